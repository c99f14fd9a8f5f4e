using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Where the meet-management connection runs, or which meet-management program it talks to.</summary>
    public enum MMAlphaUdpServiceMode
    {
        [Description("Off")] Off,
        [Description("Listen on this computer")] Client,
        [Description("Listen on the timer")] Timer,
        [Description("Meet Manager 6")] MM6,
        [Description("Meet Manager 7")] MM7
    }
}
