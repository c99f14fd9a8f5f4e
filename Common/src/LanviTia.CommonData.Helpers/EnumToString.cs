using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace LanviTia.CommonData.Helpers
{
    /// <summary>Display text of enum values, taken from their [Description] (and [Display(ShortName)]) attributes.</summary>
    public class EnumToString
    {
        /// <summary>
        /// The value's description; with shortForm, its short name where it has one (e.g. "SCM"
        /// for short course meters). A value without attributes gives its name, a non-enum its
        /// ToString(), null an empty string.
        /// </summary>
        public string GetString(object value, bool shortForm)
        {
            if (value is not Enum)
            {
                return value?.ToString() ?? string.Empty;
            }

            var name = Enum.GetName(value.GetType(), value);
            var field = name == null ? null : value.GetType().GetField(name);
            if (field == null)
            {
                return value.ToString();
            }

            var shortName = shortForm ? field.GetCustomAttribute<DisplayAttribute>()?.ShortName : null;
            return shortName ?? field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
