using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.MMConnections.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;

using Microsoft.Extensions.Logging;

using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.WpfCommon.Controllers
{
    /// <summary>
    /// The client's race state for its course: session, events, heats, the current race and its lanes, and
    /// whether the race is reset, running or finished. It follows the timer's pushes (and re-reads the current
    /// heat from the timer when they say something changed), sends the operator's race commands to the timer,
    /// registers the current session in the container (under ClientConstants.CurrentSession) and announces a
    /// course change (CourseIdChangedEvent). Manual start and reset requests (ManualStartEvent,
    /// SendRaceResetToServerEvent) go to the timer through the connection itself.
    /// </summary>
    public class ClientRaceController : BindableBase
    {
        private readonly IContainerExtension _container;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<ClientRaceController> _logger;
        private readonly SemaphoreSlim _refreshLock = new(1, 1);
        private readonly ITimerClientManager _timerClientManager;
        private int _courseId;
        private SwimEvent _currentEvent;
        private SwimHeat _currentHeat;
        private Session _currentSession;
        private List<SwimEvent> _events = new();
        private SwimHeat _finishedHeat;
        private SwimHeat _racedHeat;
        private List<SwimHeat> _heats = new();
        private bool _isFinished;
        private bool _isReset = true;
        private bool _isRunning;
        private TimeSpan _runningTime;

        public ClientRaceController(ITimerClientManager timerClientManager, IEventAggregator eventAggregator,
            IContainerExtension container, ILogger<ClientRaceController> logger)
        {
            _timerClientManager = timerClientManager;
            _eventAggregator = eventAggregator;
            _container = container;
            _logger = logger;
            _courseId = ClientConstants.CurrentCourseId;

            NextEventCommand = new DelegateCommand(() => GoToEvent(+1), () => CanGoToEvent(+1));
            PreviousEventCommand = new DelegateCommand(() => GoToEvent(-1), () => CanGoToEvent(-1));
            NextHeatCommand = new DelegateCommand(() => GoToHeat(+1), () => CanGoToHeat(+1));
            PreviousHeatCommand = new DelegateCommand(() => GoToHeat(-1), () => CanGoToHeat(-1));
            SplitArmAllCommand = new DelegateCommand(() => _ = CallTimerAsync(() => RaceTimer.ArmSplitAsync(CourseId, 0)), () => IsRunning);
            FinishArmAllCommand = new DelegateCommand(() => _ = CallTimerAsync(() => RaceTimer.ArmFinishAsync(CourseId, 0)), () => IsRunning);
            ScoreboardClearLanesCommand = new DelegateCommand(() => _ = CallTimerAsync(() => RaceTimer.ClearScoreboardLanesAsync(CourseId)));

            _eventAggregator.GetEvent<RaceStartedEvent>().Subscribe(OnRaceStarted, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RunningTimeUpdatedEvent>().Subscribe(OnRunningTimeUpdated, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RaceFinishedEvent>().Subscribe(OnRaceFinished, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RaceResetEvent>().Subscribe(OnRaceReset, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CurrentEventHeatChangedEvent>().Subscribe(e => _ = RefreshAsync(), ThreadOption.UIThread);
            _eventAggregator.GetEvent<CurrentRaceChangedEvent>().Subscribe(e => _ = RefreshAsync(), ThreadOption.UIThread);
            _eventAggregator.GetEvent<SavedRaceUpdatedEvent>().Subscribe(OnSavedRaceUpdated, ThreadOption.UIThread);
            _eventAggregator.GetEvent<EventSequenceUpdatedEvent>().Subscribe(e => _ = RefreshAsync(true), ThreadOption.UIThread);
            _eventAggregator.GetEvent<SessionSettingsChangedEvent>().Subscribe(OnSessionSettingsChanged, ThreadOption.UIThread);
        }

        /// <summary>The course (pool) this client times.</summary>
        public int CourseId
        {
            get => _courseId;
            private set => SetProperty(ref _courseId, value);
        }

        public Session CurrentSession
        {
            get => _currentSession;
            private set => SetProperty(ref _currentSession, value);
        }

        /// <summary>The session's events in sequence order.</summary>
        public List<SwimEvent> Events
        {
            get => _events;
            private set => SetProperty(ref _events, value);
        }

        public SwimEvent CurrentEvent
        {
            get => _currentEvent;
            private set => SetProperty(ref _currentEvent, value);
        }

        /// <summary>The current event's heats; the current heat is the item of this list.</summary>
        public List<SwimHeat> Heats
        {
            get => _heats;
            private set => SetProperty(ref _heats, value);
        }

        public SwimHeat CurrentHeat
        {
            get => _currentHeat;
            private set => SetProperty(ref _currentHeat, value);
        }

        /// <summary>One controller per lane of the current heat, in lane order.</summary>
        public ObservableCollection<ClientLaneController> Lanes { get; } = new();

        /// <summary>No race is under way: the event and heat may change and lanes may be switched.</summary>
        public bool IsReset
        {
            get => _isReset;
            private set => SetProperty(ref _isReset, value);
        }

        public bool IsRunning
        {
            get => _isRunning;
            private set => SetProperty(ref _isRunning, value);
        }

        /// <summary>Every lane has finished; the race waits for its reset.</summary>
        public bool IsFinished
        {
            get => _isFinished;
            private set => SetProperty(ref _isFinished, value);
        }

        /// <summary>The heat raced before the last reset (what Print and the print on reset report); null before any race.</summary>
        public SwimHeat FinishedHeat
        {
            get => _finishedHeat;
            private set => SetProperty(ref _finishedHeat, value);
        }

        /// <summary>The race's running time as the timer last reported it.</summary>
        public TimeSpan RunningTime
        {
            get => _runningTime;
            private set => SetProperty(ref _runningTime, value);
        }

        public DelegateCommand NextEventCommand { get; }

        public DelegateCommand PreviousEventCommand { get; }

        public DelegateCommand NextHeatCommand { get; }

        public DelegateCommand PreviousHeatCommand { get; }

        public DelegateCommand SplitArmAllCommand { get; }

        public DelegateCommand FinishArmAllCommand { get; }

        public DelegateCommand ScoreboardClearLanesCommand { get; }

        internal ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        internal ITimerRaceFunctions RaceTimer => _timerClientManager.GetCurrentConnection<ITimerRaceFunctions>();

        /// <summary>Reads the race state of the course from the timer (after connecting or changing course).</summary>
        public async Task LoadAsync()
        {
            try
            {
                var running = await TimerClient.GetRaceRunningStatusAsync();
                SetRaceState(isReset: !running, isRunning: running, isFinished: false);
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }

            await RefreshAsync(true);
        }

        /// <summary>Switches the client to another course and loads its race.</summary>
        public async Task SetCourseAsync(int courseId)
        {
            ClientConstants.CurrentCourseId = courseId;
            CourseId = courseId;
            _eventAggregator.GetEvent<CourseIdChangedEvent>().Publish(courseId);
            await LoadAsync();
        }

        public Task ChangeSessionAsync(int sessionId) => CallTimerAsync(() => RaceTimer.ChangeCurrentSessionAsync(CourseId, sessionId));

        /// <summary>Asks the timer to go to the event's heat (the timer's push then updates this controller).</summary>
        public Task ChangeEventHeatAsync(SwimEvent swimEvent, int heatNumber = 1) =>
            CallTimerAsync(() => RaceTimer.ChangeCurrentEventHeatAsync(CourseId, swimEvent.Id, heatNumber));

        public Task ResolveUnexpectedStartAsync(UnexpectedStartInfo info) => CallTimerAsync(() => RaceTimer.ResolveUnexpectedStartAsync(info));

        public Task SetScoreboardStateAsync(ScoreboardState state) => CallTimerAsync(() => RaceTimer.SetScoreboardStateAsync(CourseId, state));

        /// <summary>
        /// The race finished before the last reset as the timer keeps it (lanes, splits, event and session); null before
        /// any race, or when the timer cannot give it (logged).
        /// </summary>
        public async Task<SwimHeat> GetFinishedRaceAsync()
        {
            try
            {
                var heat = FinishedHeat == null ? null
                    : await TimerClient.GetSwimHeatAsync(FinishedHeat.Id, nameof(SwimHeat.Lanes) + "." + nameof(Lane.SplitTimes), nameof(SwimHeat.SwimEvent));
                if (heat?.SwimEvent != null && heat.SwimEvent.SessionId == CurrentSession?.Id)
                {
                    heat.SwimEvent.Session = CurrentSession;
                }

                return heat;
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
                return null;
            }
        }

        /// <summary>Sends the swimmers' names of the scoreboard-name files (.scb) of the session's events to the timer, heat by heat.</summary>
        public async Task LoadScoreboardNamesAsync(IEnumerable<string> files)
        {
            var session = CurrentSession ?? throw new InvalidOperationException("No session is raced.");
            foreach (var startList in files.SelectMany(ScbFile.Read).Where(s => Events.Any(e => e.EventNumber == s.EventNumber)))
            {
                await TimerClient.UpdateStartListAsync(new UpdateStartListInfo(session.Id, startList));
            }
        }

        public Task ClearScoreboardNamesAsync() =>
            CurrentSession == null ? Task.CompletedTask : CallTimerAsync(() => TimerClient.ClearScoreboardNamesAsync(CurrentSession.Id));

        /// <summary>
        /// Whether the event list shows the event: with a skip mode, a 25 m course (1) keeps one age group's
        /// events (Boys/Girls for SkipOpposite, Men/Women for SkipSame), a 50 m course (2) the other, and any
        /// other course none.
        /// </summary>
        private bool IsEventShown(SwimEvent swimEvent)
        {
            var youth = swimEvent.Gender is Gender.Boys or Gender.Girls;
            var adult = swimEvent.Gender is Gender.Men or Gender.Women;
            return CurrentSession?.Settings?.EventSkipMode switch
            {
                SessionEventSkipMode.SkipOpposite => CourseId == (int)PoolModes.Short25M ? youth : CourseId == (int)PoolModes.Long50M && adult,
                SessionEventSkipMode.SkipSame => CourseId == (int)PoolModes.Long50M ? youth : CourseId == (int)PoolModes.Short25M && adult,
                _ => true
            };
        }

        /// <summary>
        /// Re-reads the course's current heat (with its lanes) and, when they changed (or when forced), the
        /// session, its events and the event's heats.
        /// </summary>
        public async Task RefreshAsync(bool reloadSession = false)
        {
            await _refreshLock.WaitAsync();
            try
            {
                var heat = await RaceTimer.GetCurrentSwimHeatAsync(CourseId);
                if (heat == null)
                {
                    Clear();
                    return;
                }

                var sessionId = heat.SwimEvent?.SessionId ?? 0;
                if (reloadSession || CurrentSession?.Id != sessionId)
                {
                    var session = await TimerClient.GetSessionAsync(sessionId, nameof(Session.Settings), nameof(Session.SwimMeet));
                    var events = await TimerClient.GetSwimEventsForSessionAsync(sessionId);
                    events.ForEach(e => e.Session = session);
                    _container.RegisterInstance(session, ClientConstants.CurrentSession);
                    CurrentSession = session;
                    Events = events.OrderBy(e => e.Order).ToList();
                    CurrentEvent = null;
                }

                // A heat without id: the session has no heat to race yet, the screen shows it empty.
                if (heat.Id == 0)
                {
                    Clear();
                    return;
                }

                var swimEvent = Events.FirstOrDefault(e => e.Id == heat.SwimEventId) ?? heat.SwimEvent;
                if (CurrentEvent?.Id != swimEvent?.Id || Heats.All(h => h.Id != heat.Id))
                {
                    Heats = (await TimerClient.GetSwimHeatsForEventAsync(heat.SwimEventId)).OrderBy(h => h.HeatNumber).ToList();
                    CurrentEvent = swimEvent;
                }

                heat.SwimEvent = swimEvent;
                heat.Lanes.ForEach(l => l.SwimHeat = heat);
                Heats = Heats.Select(h => h.Id == heat.Id ? heat : h).ToList();
                CurrentHeat = heat;
                UpdateLanes(heat);
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }
            finally
            {
                _refreshLock.Release();
                UpdateCommands();
            }
        }

        /// <summary>Sends a command to the timer; a failure (or no connection) is logged.</summary>
        internal async Task CallTimerAsync(Func<Task> call, [CallerMemberName] string caller = "")
        {
            try
            {
                await call();
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e, "{0}", caller);
            }
        }

        private void Clear()
        {
            CurrentHeat = null;
            CurrentEvent = null;
            Heats = new();
            Lanes.Clear();
        }

        private void UpdateLanes(SwimHeat heat)
        {
            var lanes = heat.Lanes.OrderBy(l => l.LaneNumber).ToList();
            foreach (var extra in Lanes.Where(c => lanes.All(l => l.LaneNumber != c.LaneNumber)).ToList()) Lanes.Remove(extra);
            for (var i = 0; i < lanes.Count; i++)
            {
                var controller = Lanes.FirstOrDefault(c => c.LaneNumber == lanes[i].LaneNumber);
                if (controller == null)
                {
                    controller = _container.Resolve<ClientLaneController>((typeof(ClientRaceController), this));
                    Lanes.Insert(i, controller);
                }

                controller.Lane = lanes[i];
            }
        }

        private bool CanGoToEvent(int step) => IsReset && FindEvent(step) != null;

        private bool CanGoToHeat(int step) => IsReset && FindHeat(step) != null;

        private void GoToEvent(int step)
        {
            var swimEvent = FindEvent(step);
            if (swimEvent != null) _ = ChangeEventHeatAsync(swimEvent);
        }

        private void GoToHeat(int step)
        {
            var heat = FindHeat(step);
            if (heat != null) _ = ChangeEventHeatAsync(CurrentEvent, heat.HeatNumber);
        }

        /// <summary>The next (+1) or previous (-1) event, in sequence, that the event list shows.</summary>
        private SwimEvent FindEvent(int step)
        {
            var index = CurrentEvent == null ? (step > 0 ? -1 : Events.Count) : Events.FindIndex(e => e.Id == CurrentEvent.Id);
            for (index += step; index >= 0 && index < Events.Count; index += step)
            {
                if (IsEventShown(Events[index])) return Events[index];
            }

            return null;
        }

        private SwimHeat FindHeat(int step)
        {
            var index = CurrentHeat == null ? -1 : Heats.FindIndex(h => h.Id == CurrentHeat.Id) + step;
            return index >= 0 && index < Heats.Count ? Heats[index] : null;
        }

        private void OnRaceStarted(RaceStartedEventInfo info)
        {
            _racedHeat = CurrentHeat;
            RunningTime = TimeSpan.Zero;
            SetRaceState(isReset: false, isRunning: true, isFinished: false);
        }

        private void OnRunningTimeUpdated(RunningTimeUpdatedEventInfo info) => RunningTime = info.RunningTime;

        /// <summary>A finish that is not final (a late touch) puts the race back into running.</summary>
        private void OnRaceFinished(RaceFinishedEventInfo info)
        {
            SetRaceState(isReset: false, isRunning: !info.IsFinished, isFinished: info.IsFinished);
            _ = RefreshAsync();
        }

        /// <summary>
        /// The heat raced is the one current at the start: a refresh answered before this push may already show the next heat.
        /// </summary>
        private void OnRaceReset(RaceResetEventInfo info)
        {
            if (!IsReset)
            {
                FinishedHeat = _racedHeat ?? CurrentHeat;
            }

            RunningTime = TimeSpan.Zero;
            SetRaceState(isReset: true, isRunning: false, isFinished: false);
            _ = RefreshAsync();
        }

        private void OnSavedRaceUpdated(SavedRaceUpdatedEventInfo info)
        {
            if (CurrentHeat?.Id == info.HeatId) _ = RefreshAsync();
        }

        private void OnSessionSettingsChanged(SessionSettingsChangedEventInfo info)
        {
            if (CurrentSession?.Id == info.SessionId) _ = RefreshAsync(true);
        }

        private void SetRaceState(bool isReset, bool isRunning, bool isFinished)
        {
            IsReset = isReset;
            IsRunning = isRunning;
            IsFinished = isFinished;
            UpdateCommands();
        }

        private void UpdateCommands()
        {
            NextEventCommand.RaiseCanExecuteChanged();
            PreviousEventCommand.RaiseCanExecuteChanged();
            NextHeatCommand.RaiseCanExecuteChanged();
            PreviousHeatCommand.RaiseCanExecuteChanged();
            SplitArmAllCommand.RaiseCanExecuteChanged();
            FinishArmAllCommand.RaiseCanExecuteChanged();
            foreach (var lane in Lanes) lane.UpdateCommands();
        }
    }
}
