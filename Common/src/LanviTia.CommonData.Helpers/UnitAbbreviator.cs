using LanviTia.CommonData.Enums;

namespace LanviTia.CommonData.Helpers
{
    public static class UnitAbbreviator
    {
        /// <summary>The unit's abbreviation: "m" for meters, "yd" for yards.</summary>
        public static string Shorten(PoolUnit poolUnit)
        {
            return poolUnit == PoolUnit.Yards ? "yd" : "m";
        }
    }
}
