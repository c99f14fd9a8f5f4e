using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Where one workout group stands (an item of PaceClockWorkoutStatus.GroupStatus).</summary>
    public class PaceClockWorkoutGroupStatus
    {
        public int GroupId { get; set; }

        public PaceClockWorkoutGroupState WorkoutGroupState { get; set; }

        public int? CurrentSetId { get; set; }

        public int? CurrentRepCount { get; set; }

        /// <summary>Time run in the current repetition.</summary>
        public TimeSpan? CurrentTime { get; set; }
    }
}
