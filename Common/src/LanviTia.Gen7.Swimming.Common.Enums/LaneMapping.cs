using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>
    /// Order of the lanes at one end. The lane mapping editor's directions are the same two orders:
    /// NormalLaneMapping/NormalAdvanced are Even, ReverseLaneMapping/ReversedAdvanced are Reversed.
    /// </summary>
    public enum LaneMapping
    {
        [Description("Normal")] Even = 0,
        [Description("Normal")] NormalLaneMapping = Even,
        [Description("Normal")] NormalAdvanced = Even,
        [Description("Reversed")] Reversed = 1,
        [Description("Reversed")] ReverseLaneMapping = Reversed,
        [Description("Reversed")] ReversedAdvanced = Reversed,
        [Description("Advanced")] Advanced = 2
    }
}
