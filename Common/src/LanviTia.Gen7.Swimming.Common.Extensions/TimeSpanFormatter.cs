using LanviTia.CommonData.Enums;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Formats swimming times the way results show them.</summary>
    public static class TimeSpanFormatter
    {
        /// <summary>
        /// A time with as many decimals as the resolution, cut off (not rounded) as swimming times
        /// are, and no leading zero fields: 59.876 s gives "59.87" in hundredths, 62.34 s "1:02.34",
        /// 3723.4 s "1:02:03.40"; tenths give one decimal and thousandths three.
        /// </summary>
        public static string TimeSpanToString(TimeSpan time, TimingResolution timingResolution)
        {
            var decimals = timingResolution switch
            {
                TimingResolution.Tenths => 1,
                TimingResolution.Thousandths => 3,
                _ => 2
            };

            var negative = time < TimeSpan.Zero;
            var ticks = Math.Abs(time.Ticks);
            var unit = TimeSpan.TicksPerSecond / (long)Math.Pow(10, decimals);
            ticks -= ticks % unit;
            var t = TimeSpan.FromTicks(ticks);
            var fraction = (ticks % TimeSpan.TicksPerSecond / unit).ToString().PadLeft(decimals, '0');

            var hours = (long)t.TotalHours;
            string text;
            if (hours > 0)
            {
                text = $"{hours}:{t.Minutes:00}:{t.Seconds:00}.{fraction}";
            }
            else if (t.Minutes > 0)
            {
                text = $"{t.Minutes}:{t.Seconds:00}.{fraction}";
            }
            else
            {
                text = $"{t.Seconds}.{fraction}";
            }

            return negative ? "-" + text : text;
        }
    }
}
