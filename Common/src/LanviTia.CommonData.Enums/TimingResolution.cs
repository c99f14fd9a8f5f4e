using System.ComponentModel;

namespace LanviTia.CommonData.Enums
{
    /// <summary>How many decimals of a second times are shown and kept with.</summary>
    public enum TimingResolution
    {
        [Description("Hundredths (0.01)")] Hundredths,
        [Description("Tenths (0.1)")] Tenths,
        [Description("Thousandths (0.001)")] Thousandths
    }
}
