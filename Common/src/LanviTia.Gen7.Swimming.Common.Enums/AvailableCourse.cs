using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Pool course. NCSA, USAS and FINA name the same three courses after the body whose course it is.</summary>
    public enum AvailableCourse
    {
        [Description("Short course meters")] [Display(ShortName = "SCM")] Scm = 0,
        [Description("Short course meters")] [Display(ShortName = "SCM")] NCSA = Scm,
        [Description("Short course yards")] [Display(ShortName = "SCY")] Yards = 1,
        [Description("Short course yards")] [Display(ShortName = "SCY")] USAS = Yards,
        [Description("Long course meters")] [Display(ShortName = "LCM")] Lcm = 2,
        [Description("Long course meters")] [Display(ShortName = "LCM")] FINA = Lcm
    }
}
