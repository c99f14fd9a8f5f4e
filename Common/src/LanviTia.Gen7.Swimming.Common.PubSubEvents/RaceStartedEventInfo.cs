namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Pushed when a race started, with the real (wall clock) start time.</summary>
    public record RaceStartedEventInfo
    {
        public DateTime RealStartTime { get; set; }
    }
}
