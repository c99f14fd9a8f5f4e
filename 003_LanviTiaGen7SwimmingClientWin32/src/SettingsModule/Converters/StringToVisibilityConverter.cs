using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Converters
{
    /// <summary>
    /// Checks to see if the source string contains the parameter string (case sensitive either).  If true it
    /// returns the contains boolean as the visibility option.
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a bool, not a Visibility, so the binding needs its own mapping. A null value
            // or parameter gives false, and the match is ordinal and case sensitive.
            return value != null && parameter != null && ((string)value).Contains((string)parameter, StringComparison.Ordinal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
