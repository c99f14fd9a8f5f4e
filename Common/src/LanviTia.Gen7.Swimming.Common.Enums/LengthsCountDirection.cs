using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Whether the scoreboard's lengths counter counts lengths swum or lengths to go.</summary>
    public enum LengthsCountDirection
    {
        [Description("Count up")] Up,
        [Description("Count down")] Down
    }
}
