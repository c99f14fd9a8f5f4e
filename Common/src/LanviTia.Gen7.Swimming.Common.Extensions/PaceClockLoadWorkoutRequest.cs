namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Makes a workout the current one; PushToServer false adopts the timer's choice without echoing it.</summary>
    public record PaceClockLoadWorkoutRequest
    {
        public PaceClockLoadWorkoutRequest()
        {
        }

        public PaceClockLoadWorkoutRequest(int workoutId, bool pushToServer)
        {
            WorkoutId = workoutId;
            PushToServer = pushToServer;
        }

        public int WorkoutId { get; set; }
        public bool PushToServer { get; set; }
    }
}
