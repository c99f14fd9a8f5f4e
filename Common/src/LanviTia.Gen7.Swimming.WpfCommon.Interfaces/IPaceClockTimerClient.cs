/*
 * Adds pace-clock calls to the ITimerClient connection for workouts, their groups and sets. Each
 * call except PaceClockGetCurrentWorkoutIdAsync takes its own request record. The calls that
 * change something return a plain Task, so a caller learns of success only through completion or
 * an exception.
 */
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Extensions;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>The pace-clock functions of a timer connection: workouts, their groups and sets.</summary>
    public interface IPaceClockTimerClient : ITimerClient
    {
        Task PaceClockAddGroupAsync(PaceClockAddGroupRequest request);

        Task PaceClockAdvanceSetAsync(PaceClockAdvanceSetRequest request);

        /// <summary>Creates a workout and returns its id.</summary>
        Task<int> PaceClockCreateNewWorkoutAsync(PaceClockCreateNewWorkoutRequest request);

        Task PaceClockDeleteGroupAsync(PaceClockDeleteGroupRequest request);

        Task PaceClockDeleteWorkoutAsync(PaceClockDeleteWorkoutRequest request);

        /// <summary>Links or unlinks the pace clocks; true when the timer did it.</summary>
        Task<bool> PaceClockEnableDisableAsync(PaceClockEnableDisableRequest request);

        /// <summary>
        /// Takes no request, so it can be called before any workout id is known.
        /// </summary>
        Task<int> PaceClockGetCurrentWorkoutIdAsync();

        /// <summary>
        /// Returns one workout; PaceClockGetWorkoutsAsync returns a list instead.
        /// </summary>
        Task<PaceClockWorkout> PaceClockGetWorkoutAsync(PaceClockGetWorkoutRequest request);

        Task<List<PaceClockWorkout>> PaceClockGetWorkoutsAsync(PaceClockGetWorkoutsRequest request);

        Task PaceClockLoadWorkoutAsync(PaceClockLoadWorkoutRequest request);

        /// <summary>
        /// Pairs with PaceClockAdvanceSetAsync, which takes its own request type.
        /// </summary>
        Task PaceClockReverseSetAsync(PaceClockReverseSetRequest request);

        Task PaceClockStartGroupsAsync(PaceClockStartGroupsRequest request);

        Task PaceClockStopGroupsAsync(PaceClockStopGroupsRequest request);

        Task PaceClockUpdateGroupAsync(PaceClockUpdateGroupRequest request);

        Task PaceClockUpdateWorkoutAsync(PaceClockUpdateWorkoutRequest request);
    }
}
