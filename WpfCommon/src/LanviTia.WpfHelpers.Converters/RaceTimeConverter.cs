using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;

namespace LanviTia.WpfHelpers.Converters
{
    /// <summary>
    /// Converts a race time (TimeSpan?) to its text, "[h:]m:ss.ff" or "s.ff" under a minute, and reads such text
    /// back ("1:02:03.45", "2:03.45", "63.45" or "63"; empty text is no time).
    /// </summary>
    public class RaceTimeConverter : IValueConverter
    {
        private static readonly string[] Formats = [@"h\:m\:s\.FFF", @"h\:m\:s", @"m\:s\.FFF", @"m\:s"];

        public static string Format(TimeSpan? value) =>
            value == null ? string.Empty : TimeSpanFormatter.TimeSpanToString(value.Value, TimingResolution.Hundredths);

        /// <summary>False for text that is not a time; the seconds may exceed 59 only without minutes.</summary>
        public static bool TryParse(string text, out TimeSpan? value)
        {
            value = null;
            text = text?.Trim().Replace(',', '.');
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            if (!text.Contains(':'))
            {
                if (!double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var seconds))
                {
                    return false;
                }

                value = TimeSpan.FromSeconds(seconds);
                return true;
            }

            if (!TimeSpan.TryParseExact(text, Formats, CultureInfo.InvariantCulture, out var time))
            {
                return false;
            }

            value = time;
            return true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Format(value as TimeSpan?);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            TryParse(value as string, out var time) ? time : DependencyProperty.UnsetValue;
    }
}
