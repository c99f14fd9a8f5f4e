/*
 * Message record with the same shape as the add-group request, told apart only by its type: it
 * names the workout and carries the replacing group.
 */
namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Replaces a group of a workout.</summary>
    public record PaceClockUpdateGroupRequest
    {
        public PaceClockUpdateGroupRequest()
        {
        }

        public PaceClockUpdateGroupRequest(int workoutId, PaceClockWorkoutGroup group)
        {
            WorkoutId = workoutId;
            Group = group;
        }

        public int WorkoutId { get; set; }
        public PaceClockWorkoutGroup Group { get; set; }
    }
}
