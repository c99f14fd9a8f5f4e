using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Which lanes show split times on the scoreboard during a race.</summary>
    public enum ScoreboardSplits
    {
        [Description("Off")] Off,
        [Description("Leader only")] Leader,
        [Description("All lanes")] All
    }
}
