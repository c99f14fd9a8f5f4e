/*
 * Lists the backplane kinds, each with a Description attribute that gives its display text.
 */
using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>How the timer's inputs are wired, as reported by the timer.</summary>
    public enum BackplaneType
    {
        /// <summary>
        /// Values are implicit: Internal is 0 and each later member is one more, so reordering
        /// changes their numeric values.
        /// </summary>
        [Description("Internal")] Internal,
        [Description("Legacy")] Legacy,
        [Description("Parallel")] Parallel,
        [Description("Serial")] Serial,
        [Description("RS-485")] RS485,
        [Description("Hydrostar over serial")] HydrostarOverSerial,
        [Description("Gen7 RCU harness")] Gen7RcuHarness,
        [Description("Green circle")] GreenCircle,
        [Description("Blue square")] BlueSquare
    }
}
