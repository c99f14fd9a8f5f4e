namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Marks on a lane that take it out of the placing, combinable.</summary>
    [Flags]
    public enum PlaceAdjustmentFlags
    {
        None = 0,
        Disqualify = 1,
        NoShow = 2,
        Exhibition = 4
    }
}
