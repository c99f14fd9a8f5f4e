namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>Pushed when the stored results of a heat changed.</summary>
    public record SavedRaceUpdatedEventInfo
    {
        public int HeatId { get; set; }
    }
}
