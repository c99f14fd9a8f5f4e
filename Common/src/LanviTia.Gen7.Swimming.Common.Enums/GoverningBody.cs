/*
 * Lists the governing bodies a meet can name, each with Description text; values run 0 to 3.
 */
using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    public enum GoverningBody
    {
        [Description("Aquatic international")] AquaticInternational,
        [Description("NASA adaptive")] NasaAdaptive,
        [Description("NASA group fitness")] NasaGroupFitness,
        [Description("Other")] Other
    }
}
