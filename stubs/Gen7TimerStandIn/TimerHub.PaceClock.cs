// Stand-in for the timer's hardware side: the timer hub's pace-clock operations.
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Extensions;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    public partial class TimerHub
    {
        public Task<int> PaceClockCreateNewWorkoutAsync(PaceClockCreateNewWorkoutRequest request) => _paceClock.CreateWorkoutAsync(request);

        public List<PaceClockWorkout> PaceClockGetWorkoutsAsync(PaceClockGetWorkoutsRequest request) => _paceClock.GetWorkouts(request);

        public PaceClockWorkout PaceClockGetWorkoutAsync(PaceClockGetWorkoutRequest request) => _paceClock.GetWorkout(request.WorkoutId);

        public int PaceClockGetCurrentWorkoutIdAsync() => _paceClock.CurrentWorkoutId;

        public Task PaceClockUpdateWorkoutAsync(PaceClockUpdateWorkoutRequest request) => _paceClock.UpdateWorkoutAsync(request);

        public Task PaceClockDeleteWorkoutAsync(PaceClockDeleteWorkoutRequest request) => _paceClock.DeleteWorkoutAsync(request.WorkoutId);

        /// <summary>Makes the workout current when the client pushes its choice; a client adopting the timer's choice changes nothing.</summary>
        public Task PaceClockLoadWorkoutAsync(PaceClockLoadWorkoutRequest request) =>
            request.PushToServer ? _paceClock.LoadWorkoutAsync(request.WorkoutId) : Task.CompletedTask;

        public Task PaceClockAddGroupAsync(PaceClockAddGroupRequest request) => _paceClock.AddGroupAsync(request);

        public Task PaceClockUpdateGroupAsync(PaceClockUpdateGroupRequest request) => _paceClock.UpdateGroupAsync(request);

        public Task PaceClockDeleteGroupAsync(PaceClockDeleteGroupRequest request) => _paceClock.DeleteGroupAsync(request.GroupId);

        public Task PaceClockStartGroupsAsync(PaceClockStartGroupsRequest request) => _paceClock.StartGroupsAsync(request.GroupIds);

        public Task PaceClockStopGroupsAsync(PaceClockStopGroupsRequest request) => _paceClock.StopGroupsAsync(request.GroupIds);

        public Task PaceClockAdvanceSetAsync(PaceClockAdvanceSetRequest request) => _paceClock.AdvanceSetAsync(request.GroupId);

        public Task PaceClockReverseSetAsync(PaceClockReverseSetRequest request) => _paceClock.ReverseSetAsync(request.GroupId);

        public bool PaceClockEnableDisableAsync(PaceClockEnableDisableRequest request) => true;
    }
}
