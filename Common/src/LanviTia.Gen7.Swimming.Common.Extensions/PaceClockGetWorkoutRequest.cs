namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Asks for a workout with its groups and sets.</summary>
    public record PaceClockGetWorkoutRequest
    {
        public PaceClockGetWorkoutRequest()
        {
        }

        public PaceClockGetWorkoutRequest(int workoutId)
        {
            WorkoutId = workoutId;
        }

        public int WorkoutId { get; set; }
    }
}
