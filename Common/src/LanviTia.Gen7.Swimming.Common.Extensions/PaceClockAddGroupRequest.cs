/*
 * Message record naming the workout a group joins; the empty constructor and setters let a
 * serializer rebuild it.
 */
namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Adds a group to a workout.</summary>
    public record PaceClockAddGroupRequest
    {
        public PaceClockAddGroupRequest()
        {
        }

        public PaceClockAddGroupRequest(int workoutId, PaceClockWorkoutGroup group)
        {
            WorkoutId = workoutId;
            // Stores the caller's group object itself, not a copy of it.
            Group = group;
        }

        public int WorkoutId { get; set; }
        public PaceClockWorkoutGroup Group { get; set; }
    }
}
