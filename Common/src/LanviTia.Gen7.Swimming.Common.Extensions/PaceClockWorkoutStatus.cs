namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Where the running workout's groups stand, as pushed by the timer.</summary>
    public class PaceClockWorkoutStatus
    {
        public int CurrentWorkoutId { get; set; }

        public List<PaceClockWorkoutGroupStatus> GroupStatus { get; set; } = new();
    }
}
