/*
 * Converts a bound value to display text by passing it, unchanged, to EnumToString.GetString with
 * false as the second argument; converting back yields DependencyProperty.UnsetValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using LanviTia.CommonData.Helpers;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Converters
{
    public class Gen7ProductGroupConverter : IValueConverter
    {
        /// <summary>
        /// Unlike the device node converter's shared static helper, each instance of this converter
        /// creates its own.
        /// </summary>
        private EnumToString _enumToString;

        public Gen7ProductGroupConverter()
        {
            _enumToString = new EnumToString();
        }

        [ExcludeFromCodeCoverage]
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return _enumToString.GetString(value, false);
        }

        [ExcludeFromCodeCoverage]
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            DependencyProperty.UnsetValue;
    }
}
