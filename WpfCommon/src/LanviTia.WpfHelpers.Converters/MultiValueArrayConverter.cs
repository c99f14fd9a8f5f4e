using System.Globalization;
using System.Windows.Data;

namespace LanviTia.WpfHelpers.Converters
{
    /// <summary>Hands a multi-binding's values on as one object[] (e.g. a command's lane and input type).</summary>
    public class MultiValueArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.Clone();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
