using System.ComponentModel;

namespace LanviTia.CommonData.Enums
{
    /// <summary>Which events a course skips when two courses run one session.</summary>
    public enum SessionEventSkipMode
    {
        [Description("Skip no events")] None,
        [Description("Skip events of the opposite age group")] SkipOpposite,
        [Description("Skip events of the same age group")] SkipSame
    }
}
