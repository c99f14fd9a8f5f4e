namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Run state of a pace clock workout group.</summary>
    public enum PaceClockWorkoutGroupState
    {
        Stopped,
        Playing,
        Complete
    }
}
