/*
 * Message record carrying a new workout's description and date; because it is a record, two
 * requests with equal values compare equal.
 */
namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Creates a workout; the timer answers with its id.</summary>
    public record PaceClockCreateNewWorkoutRequest
    {
        public PaceClockCreateNewWorkoutRequest()
        {
        }

        /// <summary>
        /// No checks are made, so a null description is kept as null.
        /// </summary>
        public PaceClockCreateNewWorkoutRequest(string description, DateTime workoutDate)
        {
            Description = description;
            WorkoutDate = workoutDate;
        }

        public string Description { get; set; }
        public DateTime WorkoutDate { get; set; }
    }
}
