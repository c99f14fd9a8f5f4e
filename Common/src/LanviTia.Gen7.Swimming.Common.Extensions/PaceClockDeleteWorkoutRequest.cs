/*
 * Message record naming, by id only, the workout to delete; the parameterless constructor leaves
 * WorkoutId at 0 until a serializer or caller sets it.
 */
namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Deletes a workout.</summary>
    public record PaceClockDeleteWorkoutRequest
    {
        public PaceClockDeleteWorkoutRequest()
        {
        }

        public PaceClockDeleteWorkoutRequest(int workoutId)
        {
            WorkoutId = workoutId;
        }

        public int WorkoutId { get; set; }
    }
}
