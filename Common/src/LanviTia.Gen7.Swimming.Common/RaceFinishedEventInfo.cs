namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Pushed when the race is finished, or (IsFinished false) back to running after a late touch.</summary>
    public record RaceFinishedEventInfo
    {
        public bool IsFinished { get; set; }
    }
}
