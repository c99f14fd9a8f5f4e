using System.Globalization;
using System.Windows.Data;
using LanviTia.Gen7.Swimming.Common.Helpers;

namespace LanviTia.WpfHelpers.Converters
{
    /// <summary>Shows an enum value by its display text (see EnumDisplayer).</summary>
    public class EnumDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Enum ? new EnumDisplayer(value.GetType()).Convert(value, targetType, parameter, culture) : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
