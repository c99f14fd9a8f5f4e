using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The data protocol sent out of a scoreboard output; all but BlueSquare need a licence.</summary>
    public enum ScoreboardOutputProtocol
    {
        [Description("Gen7 Standard")]
        BlueSquare,

        [Description("Daktronics")]
        Daktronics,

        [Description("CTS")]
        Cts,

        [Description("Timis Online")]
        TimisOnline,

        [Description("Omega")]
        Omega,

        [Description("Gen7 Legacy")]
        LegacyGen7
    }
}
