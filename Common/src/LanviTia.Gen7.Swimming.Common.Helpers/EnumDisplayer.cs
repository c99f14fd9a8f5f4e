using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>
    /// The values of an enum type in value order (an alias counts once), and each value's display
    /// text: its [Description] when it has one, else its name.
    /// </summary>
    public class EnumDisplayer
    {
        public EnumDisplayer(Type type)
        {
            if (type == null || !type.IsEnum)
            {
                throw new ArgumentException("The type must be an enum type.", nameof(type));
            }

            Type = type;
            DisplayValues = new ReadOnlyCollection<object>(Enum.GetValues(type).Cast<object>().Distinct().ToList());
        }

        public Type Type { get; }

        public ReadOnlyCollection<object> DisplayValues { get; }

        /// <summary>The display text of an enum value (the converter signature: target type, parameter and culture are not used).</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var name = Enum.GetName(Type, value);
            if (name == null)
            {
                return value.ToString();
            }

            return Type.GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
