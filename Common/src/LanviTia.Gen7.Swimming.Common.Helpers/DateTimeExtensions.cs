namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    public static class DateTimeExtensions
    {
        /// <summary>The next whole hour after the time: 9:00 and 9:59 both give 10:00.</summary>
        public static DateTime NextHour(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind).AddHours(1);
        }
    }
}
