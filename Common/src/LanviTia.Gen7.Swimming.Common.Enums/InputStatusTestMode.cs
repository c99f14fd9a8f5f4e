using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>How an input counts as tested in the input status screen.</summary>
    public enum InputStatusTestMode
    {
        [Description("A single push")] Latching,
        [Description("Require continuous push")] RequireContinuousPush
    }
}
