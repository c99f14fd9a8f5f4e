namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The running time of the current race, as pushed by the timer.</summary>
    public record RunningTimeUpdatedEventInfo
    {
        public TimeSpan RunningTime { get; set; }
    }
}
