using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>How lane numbers are shown: One shows stored lane 1 as lane 0.</summary>
    public enum FirstLane
    {
        [Description("None")] None,
        [Description("Lanes start at 1")] Zero,
        [Description("Lanes start at 0")] One
    }
}
