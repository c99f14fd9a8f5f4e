/*
 * Message record naming a workout by id and carrying its new description and date, the same pair a
 * create request holds plus the id.
 */
namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Changes the description and date of a workout.</summary>
    public record PaceClockUpdateWorkoutRequest
    {
        public PaceClockUpdateWorkoutRequest()
        {
        }

        /// <summary>
        /// Arguments are stored as given, without checks.
        /// </summary>
        public PaceClockUpdateWorkoutRequest(int workoutId, string description, DateTime workoutDate)
        {
            WorkoutId = workoutId;
            Description = description;
            WorkoutDate = workoutDate;
        }

        public int WorkoutId { get; set; }
        public string Description { get; set; }
        public DateTime WorkoutDate { get; set; }
    }
}
