using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Where a timing event happens. Near/Far are short names for NearEnd/FarEnd; Course means the whole course (the start).</summary>
    public enum TimingEventEnd
    {
        [Description("Course")] Course = 0,
        [Description("Near end")] NearEnd = 1,
        [Description("Near end")] Near = NearEnd,
        [Description("Far end")] FarEnd = 2,
        [Description("Far end")] Far = FarEnd
    }
}
