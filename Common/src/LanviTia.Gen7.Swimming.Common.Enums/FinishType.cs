using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Primary finish input at one end of the pool.</summary>
    public enum FinishType
    {
        [Description("Touchpad")] Touch,
        [Description("Buttons")] Buttons
    }
}
