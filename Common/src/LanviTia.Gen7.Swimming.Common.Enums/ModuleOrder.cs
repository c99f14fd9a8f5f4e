using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Order of the scoreboard's lane modules.</summary>
    public enum ModuleOrder
    {
        [Description("Normal")] Normal,
        [Description("Reversed")] Reversed
    }
}
