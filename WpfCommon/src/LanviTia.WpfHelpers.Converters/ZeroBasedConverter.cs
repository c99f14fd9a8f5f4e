using System.Globalization;
using System.Windows.Data;

namespace LanviTia.WpfHelpers.Converters
{
    /// <summary>Turns a one-based number as shown (segment 1) into the zero-based one the code takes (0).</summary>
    public class ZeroBasedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int number ? number - 1 : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
