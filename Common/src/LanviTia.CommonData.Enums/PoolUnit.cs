/*
 * Pool length units, each with a display description.
 */
using System.ComponentModel;

namespace LanviTia.CommonData.Enums
{
    public enum PoolUnit
    {
        [Description("Meters")] Meters,
        [Description("Yards")] Yards
    }
}
