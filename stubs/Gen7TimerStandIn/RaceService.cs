// Stand-in for the timer's hardware side: the simulated race of each course (start, running time, touches, finish, reset).
using System.Diagnostics;
using System.Globalization;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.AspNetCore.SignalR;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    /// <summary>
    /// The race of each course on its current heat: a start (injected or manual) sets it running and sends the
    /// running time every 100 ms, injected touches give splits and finishes per lane, the race finishes when
    /// every active lane has finished, and a reset ends it and moves on to the next heat.
    /// </summary>
    public sealed class RaceService : IDisposable
    {
        /// <summary>The simulator's clock counts in units of this many ticks (0.25 ms).</summary>
        public const long TicksPerClockUnit = 2500;

        private static readonly TimeSpan ReactionLimit = TimeSpan.FromSeconds(3);
        private readonly Dictionary<int, CourseRace> _courses = new();
        private readonly IHubContext<TimerHub> _hub;
        private readonly Dictionary<(int Course, int Race), List<string>> _logs = new();
        private readonly TimerStore _store;
        private int _raceNumber;

        public RaceService(TimerStore store, IHubContext<TimerHub> hub)
        {
            _store = store;
            _hub = hub;
        }

        public bool IsAnyRaceRunning
        {
            get
            {
                lock (_store.Sync)
                {
                    return _courses.Values.Any(c => c.IsRunning);
                }
            }
        }

        /// <summary>Makes a heat the course's current race (the caller holds the store lock).</summary>
        public void SetCurrentHeat(int courseId, int heatId) => Course(courseId).HeatId = heatId;

        /// <summary>The lines of a race's raw log (null when the race is not known).</summary>
        public List<string> RaceLog(int courseId, int raceNumber)
        {
            lock (_store.Sync)
            {
                return _logs.TryGetValue((courseId, raceNumber), out var lines) ? lines.ToList() : null;
            }
        }

        /// <summary>The current race of every course that has one, as pushed when it changes.</summary>
        public List<SwimHeat> CurrentHeats()
        {
            lock (_store.Sync)
            {
                return _courses.Values.Select(c => _store.FindHeat(c.HeatId ?? 0)).Where(h => h != null).Select(CopyForPush).ToList();
            }
        }

        /// <param name="clockTime">The simulator clock's time of the start (null: timed from now, or from startedAt).</param>
        public async Task StartAsync(int courseId, TimingEventEnd end, TimeSpan? clockTime, DateTime? startedAt = null)
        {
            var pushes = new List<(string, object)>();
            lock (_store.Sync)
            {
                var race = Course(courseId);
                if (race.IsFinished)
                {
                    pushes.Add((nameof(UnexpectedStartEvent), new UnexpectedStartInfo(courseId, DateTime.Now, end)));
                }
                else if (!race.IsRunning)
                {
                    var heat = CurrentOrTestHeat(courseId, race, pushes);
                    foreach (var lane in heat.Lanes)
                    {
                        ClearTimes(lane);
                    }

                    heat.IsFinished = false;
                    heat.RaceNumber = ++_raceNumber;
                    race.IsRunning = true;
                    race.StartClockTime = clockTime;
                    race.Clock.Restart();
                    race.Offset = DateTime.Now - (startedAt ?? DateTime.Now);
                    race.Armed.Clear();
                    race.RaceNumber = heat.RaceNumber;
                    _logs[(courseId, heat.RaceNumber)] = new List<string> { LogLine(TimeSpan.Zero, 0, end, TimingEventType.Start, true) };
                    race.RunningTimer = new Timer(_ => _ = race.IsRunning ? Push(nameof(RunningTimeUpdatedEvent),
                        new RunningTimeUpdatedEventInfo { RunningTime = race.Offset + race.Clock.Elapsed }) : Task.CompletedTask, null, 100, 100);
                    pushes.Add((nameof(RaceStartedEvent), new RaceStartedEventInfo { RealStartTime = startedAt ?? DateTime.Now }));
                }

                // A start while the race runs is the same start seen again: ignored.
            }

            await Push(pushes);
        }

        public async Task InjectEventAsync(SimulatorInjectEventInfo info)
        {
            var pushes = new List<(string, object)>();
            lock (_store.Sync)
            {
                var race = Course(info.CourseId);
                var heat = race.IsRunning || race.IsFinished ? _store.FindHeat(race.HeatId ?? 0) : null;
                var lane = heat?.Lanes.FirstOrDefault(l => l.LaneNumber == info.LaneNumber && l.IsActive && !l.IsTurnedOff);
                var time = RaceTime(race, info.MmClockTime);
                if (lane == null || !Record(heat, lane, info, time, race.Armed))
                {
                    return;
                }

                _logs[(info.CourseId, race.RaceNumber)].Add(LogLine(time, info.LaneNumber, info.End, info.EventType, info.SensorState));

                TimerStore.PlaceHeat(heat);
                pushes.Add((nameof(SavedRaceUpdatedEvent), new SavedRaceUpdatedEventInfo { HeatId = heat.Id }));
                CheckFinished(race, heat, pushes);
            }

            await Push(pushes);
        }

        /// <summary>
        /// The course's current heat with its event and its lanes' splits (null when the course has no session's heat; a heat
        /// of id 0 with the session's id in its event when the course is on a session without heats).
        /// </summary>
        public SwimHeat GetCurrentHeat(int courseId)
        {
            lock (_store.Sync)
            {
                var race = Course(courseId);
                var heat = _store.FindHeat(race.HeatId ?? 0);
                if (heat == null || _store.LooseEvents.Any(e => e.Id == heat.SwimEventId))
                {
                    return race.SessionId == null ? null : new SwimHeat { SwimEvent = new SwimEvent { SessionId = race.SessionId.Value } };
                }

                return CopyForPush(heat);
            }
        }

        /// <summary>
        /// Makes a heat (the first of the session, or the event's heat of that number) the course's current race; a
        /// session without heats (sessionId) becomes the course's session with no race.
        /// </summary>
        public Task ChangeCurrentHeatAsync(int courseId, Func<SwimHeat> heatToRace, int sessionId = 0) => ChangeAsync(courseId, (race, pushes) =>
        {
            if (race.IsRunning || race.IsFinished)
            {
                throw new HubException("The race is not reset.");
            }

            var heat = heatToRace();
            if (heat == null && _store.FindSession(sessionId) != null)
            {
                (race.HeatId, race.SessionId) = (null, sessionId);
                pushes.Add((nameof(CurrentRaceChangedEvent), GetCurrentHeat(courseId)));
                return;
            }

            race.HeatId = (heat ?? throw new HubException("No such heat.")).Id;
            race.SessionId = null;
            AddRaceChanged(heat, pushes);
        });

        /// <summary>The courses that have a race or a session, and whether their race runs or has finished.</summary>
        public Dictionary<int, bool> CoursesInUse()
        {
            lock (_store.Sync)
            {
                return _courses.Where(c => c.Value.HeatId != null || c.Value.SessionId != null)
                    .ToDictionary(c => c.Key, c => c.Value.IsRunning || c.Value.IsFinished);
            }
        }

        /// <summary>The course's session: its heat's, or the session without heats it is on (null: none).</summary>
        public Session CurrentSession(int courseId)
        {
            lock (_store.Sync)
            {
                var race = Course(courseId);
                var eventId = _store.FindHeat(race.HeatId ?? 0)?.SwimEventId;
                return _store.Sessions.FirstOrDefault(s => s.Id == race.SessionId || s.Events.Any(e => e.Id == eventId));
            }
        }

        /// <summary>A start that came after the finish starts the next race, timed from that start.</summary>
        public async Task ResolveUnexpectedStartAsync(UnexpectedStartInfo info)
        {
            await ResetAsync(new RaceResetEventInfo(info.CourseId, false, 0));
            await StartAsync(info.CourseId, info.End, null, info.StartTime);
        }

        public Task SetLaneTurnedOffAsync(int courseId, int laneNumber, bool isTurnedOff) =>
            ChangeLanesAsync(courseId, laneNumber, (race, heat, lane) => lane.IsTurnedOff = isTurnedOff);

        /// <summary>The lane's next touch counts as a split (finish: false) or as the finish (true).</summary>
        public Task ArmAsync(int courseId, int laneNumber, bool finish) =>
            ChangeLanesAsync(courseId, laneNumber, (race, heat, lane) => race.Armed[lane.LaneNumber] = finish);

        /// <summary>A length the pad missed: a split without time; at the last length the finish takes the backup time.</summary>
        public Task PlusTouchAsync(int courseId, int laneNumber) => ChangeLanesAsync(courseId, laneNumber, (race, heat, lane) =>
        {
            var length = lane.SplitTimes.Count(s => s.Length != int.MaxValue) + 1;
            lane.SplitTimes.Add(new SplitTime { Id = _store.NextId(), LaneId = lane.Id, Length = length });
            if (length == Lengths(heat, lane))
            {
                lane.OfficialFinishTime ??= lane.CalculatedBackupTime;
            }
        });

        /// <summary>Takes back the lane's last touch; a finish taken back puts the race back into running.</summary>
        public Task MinusTouchAsync(int courseId, int laneNumber) => ChangeLanesAsync(courseId, laneNumber, (race, heat, lane) =>
        {
            var last = lane.SplitTimes.LastOrDefault();
            if (last == null)
            {
                return;
            }

            lane.SplitTimes.Remove(last);
            if (last.Length == Lengths(heat, lane))
            {
                lane.OfficialFinishTime = null;
            }
        });

        /// <summary>Ends the race: the test race is cleared, a swum heat stays saved and the next heat becomes current.</summary>
        public async Task ResetAsync(RaceResetEventInfo info)
        {
            var pushes = new List<(string, object)>();
            lock (_store.Sync)
            {
                var race = Course(info.CourseId);
                race.Stop();
                race.IsFinished = false;
                var heat = _store.FindHeat(race.HeatId ?? 0);
                if (heat != null && _store.LooseEvents.Any(e => e.Id == heat.SwimEventId))
                {
                    heat.Lanes.ForEach(ClearTimes);
                }
                else if (heat != null && heat.Lanes.Any(l => l.SplitTimes.Count > 0 || l.OfficialFinishTime != null))
                {
                    heat.IsFinished = true;
                    var next = NextHeat(heat);
                    if (next != null)
                    {
                        race.HeatId = next.Id;
                        AddRaceChanged(next, pushes);
                    }
                }

                pushes.Insert(0, (nameof(RaceResetEvent), new RaceResetEventInfo(info.CourseId, false, heat?.RaceNumber ?? 0)));
            }

            await Push(pushes);
        }

        private Task ChangeLanesAsync(int courseId, int laneNumber, Action<CourseRace, SwimHeat, Lane> change) => ChangeAsync(courseId, (race, pushes) =>
        {
            var heat = _store.FindHeat(race.HeatId ?? 0) ?? throw new HubException("The course has no current heat.");
            heat.Lanes.Where(l => laneNumber == 0 || l.LaneNumber == laneNumber).ToList().ForEach(l => change(race, heat, l));
            TimerStore.PlaceHeat(heat);
            pushes.Add((nameof(SavedRaceUpdatedEvent), new SavedRaceUpdatedEventInfo { HeatId = heat.Id }));
            CheckFinished(race, heat, pushes);
        });

        private async Task ChangeAsync(int courseId, Action<CourseRace, List<(string, object)>> change)
        {
            var pushes = new List<(string, object)>();
            lock (_store.Sync)
            {
                change(Course(courseId), pushes);
            }

            await Push(pushes);
        }

        /// <summary>The race finishes when every active lane has finished, and runs again when one has not.</summary>
        private static void CheckFinished(CourseRace race, SwimHeat heat, List<(string, object)> pushes)
        {
            var finished = heat.Lanes.Where(l => l.IsActive && !l.IsTurnedOff).All(l =>
                l.OfficialFinishTime != null || l.SplitTimes.Count(s => s.Length != int.MaxValue) >= Lengths(heat, l));
            if (finished == race.IsFinished || !(race.IsRunning || race.IsFinished))
            {
                return;
            }

            race.IsFinished = heat.IsFinished = finished;
            race.IsRunning = !finished;
            if (finished)
            {
                race.Clock.Stop();
            }
            else
            {
                race.Clock.Start();
            }

            pushes.Add((nameof(RaceFinishedEvent), new RaceFinishedEventInfo { IsFinished = finished }));
        }

        public void Dispose()
        {
            lock (_store.Sync)
            {
                _courses.Values.ToList().ForEach(c => c.Stop());
            }
        }

        private CourseRace Course(int courseId)
        {
            if (!_courses.TryGetValue(courseId, out var race))
            {
                _courses[courseId] = race = new CourseRace();
            }

            return race;
        }

        private SwimHeat CurrentOrTestHeat(int courseId, CourseRace race, List<(string, object)> pushes)
        {
            var heat = _store.FindHeat(race.HeatId ?? 0);
            if (heat != null)
            {
                return heat;
            }

            // No heat chosen: the race is a test race (event 0) over the pool's lanes.
            var testEvent = new SwimEvent { EventNumber = 0, Distance = 50, PoolLength = _store.Settings.DefaultPoolLength };
            heat = new SwimHeat
            {
                HeatNumber = 1, Lengths = 2, PoolLength = _store.Settings.DefaultPoolLength, PoolUnit = _store.Settings.DefaultPoolUnit,
                StartEnd = TimingEventEnd.NearEnd, FinishEnd = TimingEventEnd.NearEnd
            };
            heat.Lanes.AddRange(Enumerable.Range(1, Math.Max(1, _store.Settings.DefaultLanesInPool)).Select(n => new Lane(n) { IsActive = true }));
            testEvent.Heats.Add(heat);
            _store.AssignIds(testEvent);
            _store.LooseEvents.Add(testEvent);
            race.HeatId = heat.Id;
            AddRaceChanged(heat, pushes);
            return heat;
        }

        /// <summary>Records an input in the lane; false when the input means nothing to the race.</summary>
        private bool Record(SwimHeat heat, Lane lane, SimulatorInjectEventInfo info, TimeSpan time, Dictionary<int, bool> armed)
        {
            switch (info.EventType)
            {
                case TimingEventType.Lane or TimingEventType.Pad when info.SensorState:
                    // After the finish a touch is a late one, unless the lane was armed; an armed finish ends the lane's race.
                    var isArmed = armed.Remove(lane.LaneNumber, out var armedFinish);
                    var length = lane.OfficialFinishTime == null || isArmed ? lane.SplitTimes.Count(s => s.Length != int.MaxValue) + 1 : int.MaxValue;
                    lane.SplitTimes.Add(new SplitTime { Id = _store.NextId(), LaneId = lane.Id, Length = length, End = info.End, PadTime = time });
                    if (isArmed ? armedFinish : length == Lengths(heat, lane))
                    {
                        lane.OfficialFinishTime = time;
                    }

                    return true;
                case TimingEventType.BackupA when !info.SensorState && time < ReactionLimit:
                    lane.StartReaction ??= time;
                    return true;
                case TimingEventType.BackupA when info.SensorState:
                    lane.BackupATime ??= time;
                    return true;
                case TimingEventType.BackupB when info.SensorState:
                    lane.BackupBTime ??= time;
                    return true;
                case TimingEventType.BackupC when info.SensorState:
                    lane.BackupCTime ??= time;
                    return true;
                case TimingEventType.Relay when !info.SensorState:
                    // The take-off belongs to the touch nearest to it.
                    var split = lane.SplitTimes.Where(s => s.PadTime != null).MinBy(s => (s.PadTime.Value - time).Duration());
                    if (split != null)
                    {
                        split.RelayTime = time - split.PadTime;
                    }

                    return split != null;
                default:
                    return false;
            }
        }

        /// <summary>A raw log line: time of day, race time, lane, end, input and its state, tab separated.</summary>
        private static string LogLine(TimeSpan time, int lane, TimingEventEnd end, TimingEventType type, bool state) =>
            string.Join('\t', DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), time.ToString(@"hh\:mm\:ss\.fff"), lane, end, type, state);

        private static TimeSpan RaceTime(CourseRace race, TimeSpan clockTime) => race.StartClockTime == null
            ? race.Offset + race.Clock.Elapsed
            : TimeSpan.FromTicks((clockTime - race.StartClockTime.Value).Ticks * TicksPerClockUnit);

        private SwimHeat NextHeat(SwimHeat heat)
        {
            var swimEvent = _store.FindEvent(heat.SwimEventId);
            var session = _store.Sessions.FirstOrDefault(s => s.Events.Contains(swimEvent));
            var heats = session?.Events.OrderBy(e => e.Order).ThenBy(e => e.EventNumber)
                .SelectMany(e => e.Heats.OrderBy(h => h.HeatNumber)).ToList();
            var index = heats?.IndexOf(heat) ?? -1;
            return index >= 0 && index + 1 < heats.Count ? heats[index + 1] : null;
        }

        private void AddRaceChanged(SwimHeat heat, List<(string, object)> pushes)
        {
            pushes.Add((nameof(CurrentRaceChangedEvent), CopyForPush(heat)));
            pushes.Add((nameof(CurrentEventHeatChangedEvent),
                new CurrentEventHeatChangeEventInfo { EventNumber = _store.FindEvent(heat.SwimEventId)?.EventNumber }));
            pushes.Add((nameof(CurrentRaceOptionsChangedEvent), new CurrentRaceOptionsChangedEventInfo { RaceOptions = heat.RaceOptions }));
        }

        private SwimHeat CopyForPush(SwimHeat heat) =>
            _store.Copy(heat, nameof(SwimHeat.Lanes) + "." + nameof(Lane.SplitTimes), nameof(SwimHeat.SwimEvent));

        private static void ClearTimes(Lane lane)
        {
            lane.SplitTimes.Clear();
            lane.StartReaction = lane.OfficialFinishTime = lane.BackupATime = lane.BackupBTime = lane.BackupCTime = null;
            lane.Place = null;
        }

        /// <summary>The lengths the lane swims: those of its own race distance when it has one, else the heat's.</summary>
        private static int Lengths(SwimHeat heat, Lane lane) =>
            Math.Max(1, lane.RaceDistance > 0 && heat.PoolLength > 0 ? lane.RaceDistance.Value / heat.PoolLength : heat.Lengths);

        private Task Push(string method, object payload) => _hub.Clients.All.SendAsync(method, payload);

        private async Task Push(List<(string Method, object Payload)> pushes)
        {
            foreach (var (method, payload) in pushes)
            {
                await Push(method, payload);
            }
        }

        private sealed class CourseRace
        {
            /// <summary>Lanes whose next touch is taken as a split (false) or as the finish (true).</summary>
            public Dictionary<int, bool> Armed { get; } = new();

            public Stopwatch Clock { get; } = new();

            /// <summary>Race time that passed before the clock started (a start resolved afterwards).</summary>
            public TimeSpan Offset { get; set; }

            public int? HeatId { get; set; }

            /// <summary>The session the course is on while it has no heat (null when it has one).</summary>
            public int? SessionId { get; set; }

            public bool IsFinished { get; set; }

            public bool IsRunning { get; set; }

            public int RaceNumber { get; set; }

            public Timer RunningTimer { get; set; }

            /// <summary>The simulator clock's time of the start (null: manual start, timed by the clock).</summary>
            public TimeSpan? StartClockTime { get; set; }

            public void Stop()
            {
                IsRunning = false;
                RunningTimer?.Dispose();
                RunningTimer = null;
                Clock.Stop();
            }
        }
    }
}
