using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>What judges relay take-offs at one end.</summary>
    public enum RelayJudgingDevice
    {
        [Description("None")] None,
        [Description("Relay judging platform")] Platform
    }
}
