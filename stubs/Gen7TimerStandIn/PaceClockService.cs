// Stand-in for the timer's hardware side: the pace clocks (workouts, their groups and sets) and the running of the current workout.
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using Microsoft.AspNetCore.SignalR;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    /// <summary>
    /// The pace-clock workouts and the current one's run: a playing group counts its set time up every second, one
    /// rep per set time, and moves to the next set when the reps are done (complete after the last). Every change
    /// of the current workout's state is pushed as its status; creating or deleting a workout as new data.
    /// </summary>
    public sealed class PaceClockService : IDisposable
    {
        private static readonly TimeSpan Tick = TimeSpan.FromSeconds(1);
        private readonly IHubContext<TimerHub> _hub;
        private readonly TimerStore _store;
        private readonly Timer _timer;

        public PaceClockService(TimerStore store, IHubContext<TimerHub> hub)
        {
            _store = store;
            _hub = hub;
            _timer = new Timer(_ => _ = OnTickAsync(), null, Tick, Tick);
        }

        public int CurrentWorkoutId { get; private set; }

        public List<PaceClockWorkout> GetWorkouts(PaceClockGetWorkoutsRequest request)
        {
            lock (_store.Sync)
            {
                return _store.Workouts.Where(w => w.WorkoutDate >= request.StartDate && w.WorkoutDate <= request.EndDate)
                    .Select(w => _store.Copy(w)).ToList();
            }
        }

        public PaceClockWorkout GetWorkout(int workoutId)
        {
            lock (_store.Sync)
            {
                return _store.Copy(_store.Workouts.FirstOrDefault(w => w.Id == workoutId));
            }
        }

        public async Task<int> CreateWorkoutAsync(PaceClockCreateNewWorkoutRequest request)
        {
            int id;
            lock (_store.Sync)
            {
                id = _store.NextId();
                _store.Workouts.Add(new PaceClockWorkout { Id = id, Description = request.Description, WorkoutDate = request.WorkoutDate });
            }

            await _hub.Clients.All.SendAsync(nameof(PaceClockNewDataLoadedEvent), new PaceClockNewDataInfo());
            return id;
        }

        public Task UpdateWorkoutAsync(PaceClockUpdateWorkoutRequest request) => ChangeAsync(() =>
        {
            var workout = _store.Workouts.FirstOrDefault(w => w.Id == request.WorkoutId);
            if (workout != null)
            {
                workout.Description = request.Description;
                workout.WorkoutDate = request.WorkoutDate;
            }
        });

        public async Task DeleteWorkoutAsync(int workoutId)
        {
            await ChangeAsync(() =>
            {
                _store.Workouts.RemoveAll(w => w.Id == workoutId);
                CurrentWorkoutId = CurrentWorkoutId == workoutId ? 0 : CurrentWorkoutId;
            });
            await _hub.Clients.All.SendAsync(nameof(PaceClockNewDataLoadedEvent), new PaceClockNewDataInfo());
        }

        /// <summary>Makes a workout current, with every group stopped at its first set.</summary>
        public Task LoadWorkoutAsync(int workoutId) => ChangeAsync(() =>
        {
            CurrentWorkoutId = workoutId;
            Current()?.Groups.ToList().ForEach(g => MoveToSet(g, g.Sets.FirstOrDefault(), PaceClockWorkoutGroupState.Stopped));
        });

        public Task AddGroupAsync(PaceClockAddGroupRequest request) => ChangeAsync(() =>
        {
            var workout = _store.Workouts.FirstOrDefault(w => w.Id == request.WorkoutId);
            if (workout != null && request.Group != null)
            {
                var group = request.Group;
                group.Id = 0;
                group.Sets.ForEach(s => s.Id = 0);
                group.PaceClockWorkoutId = workout.Id;
                _store.AssignIds(group);
                MoveToSet(group, group.Sets.FirstOrDefault(), PaceClockWorkoutGroupState.Stopped);
                workout.Groups.Add(group);
            }
        });

        /// <summary>Takes the group's description and sets; its run stays the timer's, back at the first set when its set is gone.</summary>
        public Task UpdateGroupAsync(PaceClockUpdateGroupRequest request) => ChangeAsync(() =>
        {
            var group = _store.Workouts.FirstOrDefault(w => w.Id == request.WorkoutId)?.Groups.FirstOrDefault(g => g.Id == request.Group?.Id);
            if (group != null)
            {
                group.Description = request.Group.Description;
                group.Sets = request.Group.Sets;
                _store.AssignIds(group);
                var set = group.Sets.FirstOrDefault(s => s.Id == group.CurrentSetId);
                if (set == null)
                {
                    MoveToSet(group, group.Sets.FirstOrDefault(), PaceClockWorkoutGroupState.Stopped);
                }
                else
                {
                    ShowCounts(group, set);
                }
            }
        });

        public Task DeleteGroupAsync(int groupId) => ChangeAsync(() =>
        {
            foreach (var workout in _store.Workouts)
            {
                workout.Groups.Where(g => g.Id == groupId).ToList().ForEach(g => workout.Groups.Remove(g));
            }
        });

        /// <summary>Starts the groups named (all groups of the current workout when none is named).</summary>
        public Task StartGroupsAsync(List<int> groupIds) => ChangeAsync(() =>
        {
            foreach (var group in Groups(groupIds).Where(g => g.WorkoutGroupState == PaceClockWorkoutGroupState.Stopped))
            {
                group.WorkoutGroupState = PaceClockWorkoutGroupState.Playing;
            }
        });

        /// <summary>Stops the groups named (all groups of the current workout when none is named).</summary>
        public Task StopGroupsAsync(List<int> groupIds) => ChangeAsync(() =>
        {
            foreach (var group in Groups(groupIds).Where(g => g.WorkoutGroupState == PaceClockWorkoutGroupState.Playing))
            {
                group.WorkoutGroupState = PaceClockWorkoutGroupState.Stopped;
            }
        });

        public Task AdvanceSetAsync(int groupId) => ChangeAsync(() => Step(_store.FindGroup(groupId), 1));

        public Task ReverseSetAsync(int groupId) => ChangeAsync(() => Step(_store.FindGroup(groupId), -1));

        public void Dispose() => _timer.Dispose();

        private PaceClockWorkout Current() => _store.Workouts.FirstOrDefault(w => w.Id == CurrentWorkoutId);

        private IEnumerable<PaceClockWorkoutGroup> Groups(List<int> groupIds) =>
            (Current()?.Groups ?? new()).Where(g => groupIds == null || groupIds.Count == 0 || groupIds.Contains(g.Id)).ToList();

        private static void Step(PaceClockWorkoutGroup group, int direction)
        {
            if (group == null || group.Sets.Count == 0)
            {
                return;
            }

            var index = group.Sets.FindIndex(s => s.Id == group.CurrentSetId);
            if (group.WorkoutGroupState == PaceClockWorkoutGroupState.Complete)
            {
                index = group.Sets.Count;
            }

            var next = index + direction;
            if (next >= group.Sets.Count)
            {
                MoveToSet(group, null, PaceClockWorkoutGroupState.Complete);
            }
            else
            {
                var state = group.WorkoutGroupState == PaceClockWorkoutGroupState.Complete ? PaceClockWorkoutGroupState.Stopped : group.WorkoutGroupState;
                MoveToSet(group, group.Sets[Math.Max(0, next)], state);
            }
        }

        private static void MoveToSet(PaceClockWorkoutGroup group, PaceClockWorkoutSet set, PaceClockWorkoutGroupState state)
        {
            group.CurrentSetId = set?.Id;
            group.CurrentRepCount = set is { IsRestSet: false } ? 1 : null;
            group.CurrentSetTime = TimeSpan.Zero;
            group.WorkoutGroupState = set == null && group.Sets.Count > 0 ? PaceClockWorkoutGroupState.Complete : state;
            ShowCounts(group, set);
        }

        /// <summary>The current set's reps and send-off time, which the group shows as it is read (none for a rest set).</summary>
        private static void ShowCounts(PaceClockWorkoutGroup group, PaceClockWorkoutSet set)
        {
            group.CurrentSetTotalReps = set is { IsRestSet: false } ? set.RepCount : null;
            group.CurrentSetMaxTime = set is { IsRestSet: false } ? set.SetTime : null;
        }

        private async Task OnTickAsync()
        {
            var changed = false;
            lock (_store.Sync)
            {
                foreach (var group in Current()?.Groups.Where(g => g.WorkoutGroupState == PaceClockWorkoutGroupState.Playing) ?? Enumerable.Empty<PaceClockWorkoutGroup>())
                {
                    changed = true;
                    var set = group.Sets.FirstOrDefault(s => s.Id == group.CurrentSetId);
                    group.CurrentSetTime += Tick;
                    if (set == null || group.CurrentSetTime < set.SetTime)
                    {
                        continue;
                    }

                    group.CurrentSetTime = TimeSpan.Zero;
                    if (!set.IsRestSet && group.CurrentRepCount < set.RepCount)
                    {
                        group.CurrentRepCount++;
                    }
                    else
                    {
                        Step(group, 1);
                    }
                }
            }

            if (changed)
            {
                await PushStatusAsync();
            }
        }

        private async Task ChangeAsync(Action change)
        {
            lock (_store.Sync)
            {
                change();
            }

            await PushStatusAsync();
        }

        private Task PushStatusAsync()
        {
            PaceClockWorkoutStatus status;
            lock (_store.Sync)
            {
                status = new PaceClockWorkoutStatus
                {
                    CurrentWorkoutId = CurrentWorkoutId,
                    GroupStatus = (Current()?.Groups ?? new()).Select(g => new PaceClockWorkoutGroupStatus
                    {
                        GroupId = g.Id, WorkoutGroupState = g.WorkoutGroupState, CurrentSetId = g.CurrentSetId,
                        CurrentRepCount = g.CurrentRepCount, CurrentTime = g.CurrentSetTime
                    }).ToList()
                };
            }

            return _hub.Clients.All.SendAsync(nameof(PaceClockWorkoutStatusChangedEvent), status);
        }
    }
}
