/*
 * Drives the race screen from a single ClientRaceController, which holds all race state; this view
 * model only forwards the controller's property changes to its own bindings and command states,
 * and sends the operator's choices to the timer. The constructor registers handlers on the
 * CommandService's shared commands for the whole lifetime, while the print handler and the
 * keyboard bindings are registered on each navigation to the screen and removed on leaving it. The
 * first navigation starts LoadAsync once. Timer calls go through TimerClient, which asks the
 * manager for the current connection on every use. Dialog flows open a view model with
 * ShowDialogFromViewModelAsync, continue only when it comes back Confirmed, and mostly log their
 * own exceptions, which lets command handlers start them without awaiting.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using LanviTia.CommonData.Enums;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.MMConnections.Helpers;
using LanviTia.Gen7.Swimming.MMConnections.Services;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.KeySequenceLibrary;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    /// <summary>
    /// The race screen: the client's race (ClientRaceController) with its session, events, heats and lanes, the
    /// current event's record times and time standards, and the operator's race commands and keyboard shortcuts.
    /// On its first showing it waits for the timer, lets the operator pick the course (when several are connected)
    /// and a session (when the course has none). It serves the shared commands of the race (new session or meet,
    /// race data, unexpected start, scoreboard lanes, state and names, home/guest swap, lane order, screen extras, reload,
    /// race log replay, and the print on reset), prints the race just finished while shown, and opens the client's
    /// meet-management listener while the timer's settings have it listen on this computer.
    /// </summary>
    public class MainViewModel : BindableBase, INavigationAware
    {
        /// <summary>The lane chords of KeyGestures: the chord's key, then the lane's digit, each with the same modifiers.</summary>
        private static readonly (ModifierKeys Modifiers, Key Key, Func<ClientLaneController, DelegateCommand> Command)[] LaneChords =
        {
            (ModifierKeys.Control, Key.L, l => l.ToggleOnOffCommand),
            (ModifierKeys.Control, Key.D, l => l.DisqualifyCommand),
            (ModifierKeys.Control, Key.S, l => l.SplitArmCommand),
            (ModifierKeys.Control, Key.F, l => l.FinishArmCommand),
            (ModifierKeys.None, Key.Add, l => l.PlusTouchCommand),
            (ModifierKeys.Control, Key.P, l => l.PlusTouchCommand),
            (ModifierKeys.None, Key.Subtract, l => l.MinusTouchCommand),
            (ModifierKeys.Control, Key.M, l => l.MinusTouchCommand)
        };

        /// <summary>
        /// The shared commands that other screens and menus invoke; the constructor adds this view
        /// model's handlers to them.
        /// </summary>
        private readonly CommandService _commandService;
        private readonly IContainerProvider _containerProvider;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Built once in the constructor, then published for registration on every OnNavigatedTo
        /// and for unregistration on every OnNavigatedFrom.
        /// </summary>
        private readonly List<InputBinding> _keyBindings;
        private readonly ILogger<MainViewModel> _logger;
        private readonly IRegionManager _regionManager;
        private readonly ITimerClientManager _timerClientManager;
        /// <summary>
        /// Replaced as a whole by UpdateLanes rather than edited in place, so the view always binds
        /// to a freshly ordered collection.
        /// </summary>
        private ObservableCollection<ClientLaneController> _lanes = new();
        /// <summary>
        /// Set on the first OnNavigatedTo so LoadAsync runs a single time, however often the screen
        /// is shown again.
        /// </summary>
        private bool _loaded;
        private bool _showsMeetMgmtExtras;
        /// <summary>
        /// Starts as Even; only LaneMapping.Reversed changes the sort in UpdateLanes, every other
        /// value sorts lanes ascending.
        /// </summary>
        private LaneMapping _onScreenLaneOrder = LaneMapping.Even;
        /// <summary>
        /// Added to the shared print command only while this screen is shown; its bool? argument is
        /// ignored by the handler.
        /// </summary>
        private readonly DelegateCommand<bool?> _printCurrentRaceCommand;
        private List<RecordTime> _recordTimes = new();

        /// <summary>
        /// The commands are built before the controller subscriptions, then the key bindings, and
        /// Lanes is filled once at the end so the screen has lanes before any collection change
        /// arrives.
        /// </summary>
        public MainViewModel(ClientRaceController clientRaceController, ITimerClientManager timerClientManager,
            IEventAggregator eventAggregator, IContainerProvider containerProvider, IRegionManager regionManager,
            IDialogService dialogService, CommandService commandService, ILogger<MainViewModel> logger)
        {
            ClientRaceController = clientRaceController;
            _timerClientManager = timerClientManager;
            _eventAggregator = eventAggregator;
            _containerProvider = containerProvider;
            _regionManager = regionManager;
            _dialogService = dialogService;
            _commandService = commandService;
            _logger = logger;

            // Only runs while the race is reset; the discard starts the session dialog without
            // awaiting it, and NewSessionOrMeetAsync checks the reset state again itself.
            ChooseSessionCommand = new DelegateCommand(() => _ = NewSessionOrMeetAsync(false), () => ClientRaceController.IsReset);
            // Needs a reset race and a current event; because these commands observe no
            // properties, OnRaceControllerPropertyChanged raises their can-execute changes.
            EditEventCommand = new DelegateCommand(() => _ = EditEventAsync(),
                () => ClientRaceController.IsReset && ClientRaceController.CurrentEvent != null);
            SetTeamScoresCommand = new DelegateCommand(() => _ = SetTeamScoresAsync());
            // Only publishes a manual start event for another listener to act on; it is disabled
            // while the race runs and re-queried when IsRunning changes.
            ManualStartCommand = new DelegateCommand(() => _eventAggregator.GetEvent<ManualStartEvent>().Publish(true), () => !ClientRaceController.IsRunning);
            // The shell arms the reset on the first request and resets on the second.
            RequestResetCommand = new DelegateCommand(() => _eventAggregator.GetEvent<RequestResetEvent>().Publish());

            // The race's shared commands: served while the client runs, whichever screen is shown.
            commandService.NewSessionOrMeetCommand.RegisterCommand(new DelegateCommand<object>(_ => _ = NewSessionOrMeetAsync(false)));
            commandService.NavigateToRaceDataCommand.RegisterCommand(new DelegateCommand<object>(_ => NavigateToRaceData()));
            // Shared commands carry object parameters; each handler below acts only when the
            // parameter has the expected type and does nothing for any other value, null included.
            commandService.ResolveStartWithoutResetCommand.RegisterCommand(new DelegateCommand<object>(p =>
            {
                if (p is UnexpectedStartInfo info) _ = ClientRaceController.ResolveUnexpectedStartAsync(info);
            }));
            commandService.ScoreboardClearLanesCommand.RegisterCommand(ClientRaceController.ScoreboardClearLanesCommand);
            commandService.ReloadSessionSettingsAndEventsCommand.RegisterCommand(new DelegateCommand<object>(_ => _ = ClientRaceController.RefreshAsync(true)));
            commandService.SetEventHeatHomeGuestSwapStateCommand.RegisterCommand(new DelegateCommand<object>(p =>
            {
                if (p is EventHeatHomeGuestSwapState state) _ = SetEventHeatHomeGuestSwapStateAsync(state);
            }));
            commandService.SetOnScreenLaneOrderCommand.RegisterCommand(new DelegateCommand<object>(p =>
            {
                // Assigning the order rebuilds Lanes through the property's change callback, but
                // only when the order actually differs.
                if (p is LaneMapping order) OnScreenLaneOrder = order;
            }));
            commandService.SetMainScreenExtrasCommand.RegisterCommand(new DelegateCommand<object>(p =>
            {
                // Any extras value other than MeetMgmt hides the team scores.
                if (p is MainScreenExtras extras) ShowsMeetMgmtExtras = extras == MainScreenExtras.MeetMgmt;
            }));
            commandService.ScoreboardChangeStateCommand.RegisterCommand(new DelegateCommand<object>(p =>
            {
                if (p is ScoreboardState state) _ = ClientRaceController.SetScoreboardStateAsync(state);
            }));
            commandService.LoadScbFilesCommand.RegisterCommand(new DelegateCommand<object>(_ => _ = LoadScoreboardNamesAsync()));
            commandService.ClearScoreboardNamesCommand.RegisterCommand(new DelegateCommand<object>(_ => _ = ClientRaceController.ClearScoreboardNamesAsync()));
            commandService.RequestLogFilesCommand.RegisterCommand(new DelegateCommand<object>(_ => _ = ReplayLogAsync()));
            // Print current race, served while this screen is shown: the race just finished (race data serves its own).
            _printCurrentRaceCommand = new DelegateCommand<bool?>(_ =>
                RaceDataViewModel.PrintFinishedRaceAsync(ClientRaceController, commandService.ShowReportCommand));

            // Any settings change re-reads the timer's swimming settings and reapplies the
            // listener mode; the changed setting is not inspected. It runs on the UI thread
            // because it sets a bound property.
            _eventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(changedSetting => _ = ApplyMeetMgmtServiceModeAsync(), ThreadOption.UIThread);

            ClientRaceController.PropertyChanged += OnRaceControllerPropertyChanged;
            // Lanes added to or removed from the controller rebuild the on-screen list in the
            // current order.
            ClientRaceController.Lanes.CollectionChanged += (_, _) => UpdateLanes();
            _keyBindings = CreateKeyBindings();
            UpdateLanes();
        }

        public ClientRaceController ClientRaceController { get; }

        /// <summary>The event raced; choosing another one (while the race is reset) asks the timer to go to its first heat.</summary>
        public SwimEvent SelectedEvent
        {
            // Reads straight from the controller; the setter never stores a value itself.
            get => ClientRaceController.CurrentEvent;
            set
            {
                // A new choice is only sent to the timer; the displayed event updates when the
                // controller later raises CurrentEvent. A refused choice (null, the same event, or
                // a race that is not reset) raises PropertyChanged so the bound selector snaps
                // back to the controller's event.
                if (value != null && value.Id != ClientRaceController.CurrentEvent?.Id && ClientRaceController.IsReset)
                {
                    _ = ClientRaceController.ChangeEventHeatAsync(value);
                }
                else
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>The heat raced; choosing another heat of the event (while the race is reset) asks the timer to go to it.</summary>
        public SwimHeat SelectedHeat
        {
            get => ClientRaceController.CurrentHeat;
            set
            {
                // Also needs a current event, since the change is expressed as that event plus a
                // heat number.
                if (value != null && value.Id != ClientRaceController.CurrentHeat?.Id && ClientRaceController.IsReset
                    && ClientRaceController.CurrentEvent != null)
                {
                    // Moves within the current event by number: picking heat 3 sends the current
                    // event with heat 3.
                    _ = ClientRaceController.ChangeEventHeatAsync(ClientRaceController.CurrentEvent, value.HeatNumber);
                }
                else
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>The race's lanes in the on-screen order (the view shows the active ones).</summary>
        public ObservableCollection<ClientLaneController> Lanes
        {
            get => _lanes;
            private set => SetProperty(ref _lanes, value);
        }

        /// <summary>Normal: lane 1 at the top; Reversed: the highest lane at the top.</summary>
        public LaneMapping OnScreenLaneOrder
        {
            get => _onScreenLaneOrder;
            // The callback rebuilds Lanes only when the value changes.
            set => SetProperty(ref _onScreenLaneOrder, value, UpdateLanes);
        }

        /// <summary>The screen also shows its meet-management extras (the team scores): the MeetMgmt main screen extras.</summary>
        public bool ShowsMeetMgmtExtras
        {
            get => _showsMeetMgmtExtras;
            private set => SetProperty(ref _showsMeetMgmtExtras, value);
        }

        /// <summary>The current event's records and time standards (the view splits them).</summary>
        public List<RecordTime> RecordTimes
        {
            get => _recordTimes;
            private set => SetProperty(ref _recordTimes, value);
        }

        public DelegateCommand ChooseSessionCommand { get; }

        public DelegateCommand EditEventCommand { get; }

        public DelegateCommand SetTeamScoresCommand { get; }

        public DelegateCommand ManualStartCommand { get; }

        public DelegateCommand RequestResetCommand { get; }

        /// <summary>
        /// Looked up on every access, so after a reconnect each call uses the manager's current
        /// connection.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        /// <summary>
        /// Returning true makes navigation reuse this instance, which keeps its loaded flag, lane
        /// order and key bindings.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Undoes exactly what OnNavigatedTo registers, so the shortcuts and this print handler
            // act only while the race screen is shown.
            _commandService.PrintCurrentRaceCommand.UnregisterCommand(_printCurrentRaceCommand);
            _keyBindings.ForEach(b => _eventAggregator.GetEvent<KeySequenceUnregistrationEvent>().Publish(b));
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The race screen's toolbar and quick options are shown with it, on every navigation
            // here.
            _regionManager.RequestNavigate("ToolBarRegion", new Uri("MainToolBar", UriKind.Relative));
            _regionManager.RequestNavigate("QuickOptionsRegion", new Uri("QuickOptionsView", UriKind.Relative));
            _commandService.PrintCurrentRaceCommand.RegisterCommand(_printCurrentRaceCommand);
            _keyBindings.ForEach(b => _eventAggregator.GetEvent<KeySequenceRegistrationEvent>().Publish(b));
            // Everything above repeats on each visit; loading the course and session happens only
            // on the first.
            if (!_loaded)
            {
                _loaded = true;
                _ = LoadAsync();
            }
        }

        /// <summary>Waits for the timer, lets the operator pick the course when there are several, and a session when the course has none.</summary>
        private async Task LoadAsync()
        {
            try
            {
                // Only a TimerClientManager is asked to connect; with another implementation of
                // the interface this step is skipped. A failed connect ends loading with no course
                // set and no session asked for.
                if (_timerClientManager is TimerClientManager manager && !await manager.ConnectAsync())
                {
                    return;
                }

                // Several courses with timing hardware connected: the operator picks one (multi-pool racing).
                var courseId = ClientConstants.CurrentCourseId;
                // Only courses that report a connection count. Example: one connected course with
                // id 2 means course 2 is used without asking; none connected keeps the client's
                // default course id.
                var status = await TimerClient.GetSystemCourseStatusAsync();
                var courses = status.CourseStatus.Where(c => c.IsConnected).ToList();
                if (courses.Count == 1)
                {
                    courseId = courses[0].CourseId;
                }
                else if (courses.Count > 1 && status.MaxSimultaneousCourses > 1)
                {
                    // The picker appears only when two or more courses are connected and the timer
                    // allows more than one simultaneous course; otherwise the default course id
                    // stays.
                    var poolViewModel = new SelectPoolViewModel(_dialogService) { AvailableCourses = courses, ShowOkCancelButtons = true };
                    // Preselects the default course when it is among the connected ones, else
                    // nothing is selected.
                    poolViewModel.SelectedCourse = courses.FirstOrDefault(c => c.CourseId == courseId);
                    poolViewModel = await _dialogService.ShowDialogFromViewModelAsync(poolViewModel);
                    // Cancelling, or confirming without a selection, ends loading: no course is
                    // set and no session dialog follows.
                    if (!poolViewModel.Confirmed || poolViewModel.SelectedCourse == null)
                    {
                        return;
                    }

                    courseId = poolViewModel.SelectedCourse.CourseId;
                }

                // The course is set before the session check, so CurrentSession is read after the
                // chosen course has been applied.
                await ClientRaceController.SetCourseAsync(courseId);
                // The listener mode is applied on first load as well as on every later settings
                // change.
                await ApplyMeetMgmtServiceModeAsync();
                if (ClientRaceController.CurrentSession == null)
                {
                    await NewSessionOrMeetAsync(true);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }
        }

        /// <summary>
        /// Lets the operator pick or create the meet and session to race; the timer then makes the session the
        /// course's current one. The first time (no session yet) the dialog offers Exit instead of Cancel.
        /// </summary>
        private async Task NewSessionOrMeetAsync(bool firstTime)
        {
            // Ignored unless the race is reset, whether it came from the shared command or from
            // LoadAsync.
            if (!ClientRaceController.IsReset)
            {
                return;
            }

            try
            {
                var settings = await TimerClient.GetSwimmingSettingsAsync();
                var meets = new List<SwimMeet>();
                // Each meet is fetched again by id with its Sessions included, one request per
                // meet, so the dialog can list each meet's sessions.
                foreach (var meet in await TimerClient.GetAllSwimMeetsAsync())
                {
                    meets.Add(await TimerClient.GetSwimMeetAsync(meet.Id, nameof(SwimMeet.Sessions)));
                }

                // The session view model comes from the container and is shared with the meet
                // dialog, which is how the session choice is read after confirming.
                var sessionViewModel = _containerProvider.Resolve<CreateOrSelectSessionViewModel>();
                var meetViewModel = new CreateOrSelectMeetViewModel(sessionViewModel, _dialogService)
                {
                    Settings = settings,
                    IsSerial = TimerClient.ServerInfo.BackplaneType == BackplaneType.Serial,
                    FirstTime = firstTime,
                    ShowCancelButton = !firstTime,
                    ExitInsteadOfCancel = firstTime
                };
                meetViewModel.Meets = meets;
                // The current session's meet is preselected unless it is archived; without such a
                // meet, whatever selection the dialog's view model made on Meets is kept.
                var currentMeet = meets.FirstOrDefault(m => m.Id == ClientRaceController.CurrentSession?.SwimMeetId && !m.IsArchived);
                meetViewModel.SelectedMeet = currentMeet ?? meetViewModel.SelectedMeet;
                // A preselected meet opens the dialog on using an existing meet; otherwise it
                // opens on creating a new one.
                if (meetViewModel.SelectedMeet != null)
                {
                    meetViewModel.UseExistingMeet = true;
                }
                else
                {
                    meetViewModel.CreateNewMeet = true;
                }

                meetViewModel.InitSessionViewModel();
                meetViewModel = await _dialogService.ShowDialogFromViewModelAsync(meetViewModel);
                if (!meetViewModel.Confirmed)
                {
                    return;
                }

                // The meet is created first because the session is added under its id.
                var meetId = meetViewModel.CreateNewMeet ? await CreateMeetAsync(meetViewModel) : meetViewModel.SelectedMeet.Id;
                // A new session is created when that was chosen and also when no existing session
                // is selected.
                var sessionId = sessionViewModel.CreateNewSession || sessionViewModel.SelectedSession == null
                    ? await CreateSessionAsync(meetId, sessionViewModel)
                    : sessionViewModel.SelectedSession.Id;
                await ClientRaceController.ChangeSessionAsync(sessionId);
            }
            catch (Exception e)
            {
                // Errors from any step, including a meet or session the timer did not add, are
                // logged and shown to the operator as a message.
                _logger.LogErrorWithCallerName(e);
                await _dialogService.ShowErrorAsync(e.Message);
            }
        }

        /// <summary>Adds the meet to the timer (a meet the timer does not know is added) and gives its id.</summary>
        private async Task<int> CreateMeetAsync(CreateOrSelectMeetViewModel meetViewModel)
        {
            // Ids the timer knew before the update; the new meet is taken as the first id outside
            // this set. Example: known {1, 2} and afterwards {1, 2, 3} gives 3.
            var known = (await TimerClient.GetAllSwimMeetsAsync()).Select(m => m.Id).ToHashSet();
            var meet = new SwimMeet
            {
                Title = meetViewModel.NewMeetName,
                StartDate = meetViewModel.StartDate,
                EndDate = meetViewModel.EndDate,
                GoverningBody = meetViewModel.GoverningBody
            };
            await TimerClient.UpdateSwimMeetAsync(new UpdateSwimMeetInfo(ClientRaceController.CourseId, meet));
            // No new id after the update throws, which NewSessionOrMeetAsync logs and shows as an
            // error.
            return (await TimerClient.GetAllSwimMeetsAsync()).FirstOrDefault(m => !known.Contains(m.Id))?.Id
                   ?? throw new InvalidOperationException("The timer did not add the meet.");
        }

        /// <summary>Adds the new session (with its pool and, when asked, the default events) to the meet and gives its id.</summary>
        private async Task<int> CreateSessionAsync(int meetId, INewSessionData data)
        {
            // Same approach as for meets: the session ids of this meet before the update, so the
            // added one can be found afterwards.
            var known = (await TimerClient.GetSwimMeetAsync(meetId, nameof(SwimMeet.Sessions))).Sessions.Select(s => s.Id).ToHashSet();
            // The session number defaults to 1 when none was entered.
            var session = new Session
            {
                SwimMeetId = meetId,
                SessionNumber = data.SessionNumber ?? 1,
                StartTime = data.SessionStartDateTime,
                Tag = data.SessionTag
            };
            (session.Settings.PoolLength, session.Settings.PoolUnit) = data.SelectedLengthAndUnit switch
            {
                AvailableCourse.Yards => (25, PoolUnit.Yards),
                AvailableCourse.Lcm => (50, PoolUnit.Meters),
                _ => (25, PoolUnit.Meters)
            };
            // The chosen serial course configuration is kept for the current course (the timer's defaults for the other courses).
            if (data.SelectedCourseMapping != null)
            {
                // Starts from a session-specific copy of the timer's settings so every other
                // course keeps the timer's mapping, then only the current course's entry is
                // overridden.
                session.Settings.PerCourseLaneMappings = (await TimerClient.GetSwimmingSettingsAsync()).GetSessionSpecificCopy().PerCourseLaneMappings;
                // Course ids start at 1 and the list at 0: course 1 is index 0.
                session.Settings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].SerialCourseConfigId = data.SelectedCourseMapping.Id;
            }

            await TimerClient.UpdateSessionAsync(new UpdateSessionInfo(session));
            // A session that does not appear under the meet after the update throws, and no events
            // are sent.
            var sessionId = (await TimerClient.GetSwimMeetAsync(meetId, nameof(SwimMeet.Sessions))).Sessions.FirstOrDefault(s => !known.Contains(s.Id))?.Id
                            ?? throw new InvalidOperationException("The timer did not add the session.");

            // Default events are sent only after the session exists, since the sequence is
            // addressed by its id.
            if (data.IsAddingDefaultEvents && data.DefaultEventSequenceItems != null)
            {
                var settings = session.Settings;
                // Events are numbered and ordered from 1 in list order and take the session's pool
                // length and unit. Example: the third item gets EventNumber 3 and Order 3.
                var events = data.DefaultEventSequenceItems.Select((item, i) =>
                {
                    var swimEvent = item.AsSwimEvent();
                    swimEvent.EventNumber = i + 1;
                    swimEvent.Order = i + 1;
                    swimEvent.PoolLength = settings.PoolLength;
                    swimEvent.PoolUnit = settings.PoolUnit;
                    // The start end comes from the session settings, chosen by whether the race
                    // has an even or odd number of lengths.
                    swimEvent.StartEnd = swimEvent.EvenLengthCount ? settings.EvenLengthRaceStartEnd : settings.OddLengthRaceStartEnd;
                    return swimEvent;
                }).ToList();
                await SendEventSequenceAsync(sessionId, events);
            }

            return sessionId;
        }

        /// <summary>Edits the current event (gender, distance, stroke, round) and sends the session's sequence with it to the timer.</summary>
        private async Task EditEventAsync()
        {
            // Captured before any await, so a session or event change during the dialog cannot mix
            // two sessions.
            var session = ClientRaceController.CurrentSession;
            var current = ClientRaceController.CurrentEvent;
            if (session == null || current == null)
            {
                return;
            }

            try
            {
                // The whole session's events, with record times, are loaded because the full
                // sequence is resent, not just the edited event.
                var events = await TimerClient.GetSwimEventsForSessionAsync(session.Id, nameof(SwimEvent.RecordTimes));
                // The dialog is given this object from the list, and the same list is what is sent
                // once the dialog is confirmed.
                var edited = events.FirstOrDefault(e => e.Id == current.Id);
                if (edited == null)
                {
                    return;
                }

                // Two flags go to the dialog: meters, and a pool length of 25 or less. Example: a
                // 25 m pool gives true and true, a 50 m pool true and false, 25 yards false and
                // true.
                var viewModel = new SetEventPropertiesViewModel(_dialogService, session.Settings.PoolUnit == PoolUnit.Meters,
                    session.Settings.PoolLength <= 25)
                {
                    Event = edited,
                    Units = UnitAbbreviator.Shorten(session.Settings.PoolUnit)
                };
                viewModel = await _dialogService.ShowDialogFromViewModelAsync(viewModel);
                if (!viewModel.Confirmed)
                {
                    return;
                }

                // Resent in Order, replacing the session's entire sequence on the timer.
                await SendEventSequenceAsync(session.Id, events.OrderBy(e => e.Order));
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }
        }

        /// <summary>Sends a session's whole event sequence in the timer's three stages: clear, chunks of 30, finalize.</summary>
        private async Task SendEventSequenceAsync(int sessionId, IEnumerable<SwimEvent> events)
        {
            // Example: 65 events give chunks of 30, 30 and 5, so five calls in all: clear, three
            // updates, finalize. An empty list still clears and finalizes, leaving the session
            // without events.
            await TimerClient.UpdateEventsSequenceForSessionAsync(
                new UpdateEventsSequenceForSessionInfo(sessionId, null, EventSequenceUpdateStage.ClearExistingSequences));
            foreach (var chunk in events.Chunk(30))
            {
                await TimerClient.UpdateEventsSequenceForSessionAsync(
                    new UpdateEventsSequenceForSessionInfo(sessionId, chunk, EventSequenceUpdateStage.UpdateSequences));
            }

            await TimerClient.UpdateEventsSequenceForSessionAsync(
                new UpdateEventsSequenceForSessionInfo(sessionId, null, EventSequenceUpdateStage.FinalizePhasingIndexes));
        }

        /// <summary>Sends the home and guest scores entered to the timer (for the scoreboard), placed by score.</summary>
        private async Task SetTeamScoresAsync()
        {
            try
            {
                var viewModel = await _dialogService.ShowDialogFromViewModelAsync(new SetTeamScoresViewModel());
                if (!viewModel.Confirmed)
                {
                    return;
                }

                // Teams with no score are dropped and the rest placed by descending score.
                // Example: Home 40, Guest 1 55, Guest 2 empty gives Guest 1 place 1 and Home place
                // 2. Equal scores keep their listed order, as LINQ ordering is stable.
                var scores = new[]
                    {
                        ("Home", viewModel.HomeScore), ("Guest 1", viewModel.Guest1Score), ("Guest 2", viewModel.Guest2Score),
                        ("Guest 3", viewModel.Guest3Score)
                    }
                    .Where(s => s.Item2.HasValue)
                    .OrderByDescending(s => s.Item2.Value)
                    .Select((s, i) => new MeetMgmtTeamScore { Place = i + 1, Team = s.Item1, Score = s.Item2.Value })
                    .ToList();
                // Both updates carry the same LastReceived time; the second sends no scores and
                // sets the final argument to true.
                var now = DateTime.Now;
                await TimerClient.UpdateTeamScoresAsync(new TeamScoresUpdatedEventInfo(
                    new MeetMgmtTeamScores { Gender = Gender.Combined, ScoreThru = 999, LastReceived = now, Scores = scores }, false));
                await TimerClient.UpdateTeamScoresAsync(new TeamScoresUpdatedEventInfo(
                    new MeetMgmtTeamScores { Gender = Gender.Combined, ScoreThru = 999, LastReceived = now }, true));
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }
        }

        /// <summary>Maps the scoreboard's event/heat (14) and home/guest (15) channels to modules 12 and 13, or swapped.</summary>
        private async Task SetEventHeatHomeGuestSwapStateAsync(EventHeatHomeGuestSwapState state)
        {
            var sessionId = ClientRaceController.CurrentSession?.Id;
            // Custom leaves the mappings as they are, and nothing is done without a current
            // session.
            if (state == EventHeatHomeGuestSwapState.Custom || sessionId == null)
            {
                return;
            }

            try
            {
                // The session's settings are read fresh from the timer, changed, and sent back
                // whole.
                var settings = (await TimerClient.GetSessionAsync(sessionId.Value, nameof(Session.Settings))).Settings;
                var channel14 = settings.ScoreboardMappings.FirstOrDefault(m => m.ChannelNumber == ScoreboardDefaults.EventHeatChannel);
                var channel15 = settings.ScoreboardMappings.FirstOrDefault(m => m.ChannelNumber == ScoreboardDefaults.HomeGuestChannel);
                // If either channel has no mapping, neither is changed.
                if (channel14 == null || channel15 == null)
                {
                    return;
                }

                (channel14.MappedModule, channel15.MappedModule) = state == EventHeatHomeGuestSwapState.Normal ? (12, 13) : (13, 12);
                // Sent for the controller's course and the session captured above, even if the
                // controller has moved on meanwhile.
                await TimerClient.UpdateSessionSettingsAsync(new UpdateSessionSettingsInfo(ClientRaceController.CourseId, sessionId.Value, settings));
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }
        }

        /// <summary>
        /// Opens the client's meet-management UDP listener on its port in the Client mode of the settings, closes it in any other;
        /// the MM6 and MM7 modes show the screen's meet-management extras, as the quick options do.
        /// </summary>
        private async Task ApplyMeetMgmtServiceModeAsync()
        {
            try
            {
                // Resolved on each call; the open state is read from the service itself, so
                // repeated calls with an unchanged mode change nothing.
                var service = _containerProvider.Resolve<BaseMeetMgmtAlphaService>();
                var mode = (await TimerClient.GetSwimmingSettingsAsync()).MMAlphaUdpServiceMode;
                // Set before the listener is touched, so the extras follow the setting even if
                // opening or closing then fails.
                ShowsMeetMgmtExtras = mode is MMAlphaUdpServiceMode.MM6 or MMAlphaUdpServiceMode.MM7;
                var onClient = mode == MMAlphaUdpServiceMode.Client;
                if (onClient && !service.IsOpen)
                {
                    // The client port is set before opening; a listener that is already open is
                    // left on its current port.
                    await service.ChangePort(MeetMgmtAlphaProtocol.ClientUdpPort);
                    await service.Open();
                }
                else if (!onClient && service.IsOpen)
                {
                    await service.Close();
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }
        }

        /// <summary>Sends the swimmers' names of the scoreboard-name files the operator picks to the timer.</summary>
        private async Task LoadScoreboardNamesAsync()
        {
            // The file dialog runs before the try block; cancelling it sends nothing and shows no
            // error.
            var dialog = new OpenFileDialog { Multiselect = true, Filter = "Scoreboard name files (*.scb)|*.scb" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                // All picked files go in one call; any failure is logged and shown to the
                // operator.
                await ClientRaceController.LoadScoreboardNamesAsync(dialog.FileNames);
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
                await _dialogService.ShowErrorAsync(e.Message);
            }
        }

        /// <summary>Lists the timer's race logs; the one the operator picks is raced again on the current heat (while the race is reset).</summary>
        private async Task ReplayLogAsync()
        {
            // Ignored unless the race is reset, as the replay races again on the current heat.
            if (!ClientRaceController.IsReset)
            {
                return;
            }

            try
            {
                // Read once so the log list and the replay both target the same course.
                var courseId = ClientRaceController.CourseId;
                // The dialog gets the current session number (0 without a session) and the timer's
                // log file names for this course.
                var viewModel = await _dialogService.ShowDialogFromViewModelAsync(new ReplayLogViewModel(
                    ClientRaceController.CurrentSession?.SessionNumber ?? 0, await TimerClient.GetLogFileNamesAsync(courseId)));
                // Nothing is replayed when the dialog is cancelled or no file is chosen.
                if (viewModel.Confirmed && viewModel.SelectedFile != null)
                {
                    await TimerClient.ReplayLogFileAsync(courseId, viewModel.SelectedFile);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
                await _dialogService.ShowErrorAsync(e.Message);
            }
        }

        private void NavigateToRaceData()
        {
            // The from entry names this screen; meet and session are added only when a session
            // exists.
            var parameters = new NavigationParameters { { "from", "MainView" } };
            if (ClientRaceController.CurrentSession != null)
            {
                parameters.Add("meet", ClientRaceController.CurrentSession.SwimMeetId);
                parameters.Add("session", ClientRaceController.CurrentSession.Id);
            }

            _regionManager.RequestNavigate("MainRegion", new Uri("RaceDataView", UriKind.Relative), parameters);
        }

        /// <summary>Reads the current event's records and time standards (the race's events come without them).</summary>
        private async void LoadRecordTimes()
        {
            // The event is captured before the await; the result is kept only if the controller
            // still shows that event afterwards, so a slow answer for an earlier event cannot
            // overwrite a newer one.
            var swimEvent = ClientRaceController.CurrentEvent;
            try
            {
                // No current event, or an event the timer returns without records, gives an empty
                // list.
                var recordTimes = swimEvent == null
                    ? new List<RecordTime>()
                    : (await TimerClient.GetSwimEventAsync(swimEvent.Id, nameof(SwimEvent.RecordTimes)))?.RecordTimes ?? new List<RecordTime>();
                if (swimEvent == ClientRaceController.CurrentEvent)
                {
                    RecordTimes = recordTimes.OrderBy(r => r.Order).ToList();
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
            }
        }

        private void OnRaceControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards controller changes to this view model's bindings and command states, since
            // these commands observe no properties themselves.
            switch (e.PropertyName)
            {
                case nameof(ClientRaceController.CurrentEvent):
                    RaisePropertyChanged(nameof(SelectedEvent));
                    EditEventCommand.RaiseCanExecuteChanged();
                    // Record times are reloaded on every event change, including a change to no
                    // event, which clears them.
                    LoadRecordTimes();
                    break;
                case nameof(ClientRaceController.CurrentHeat):
                    RaisePropertyChanged(nameof(SelectedHeat));
                    break;
                case nameof(ClientRaceController.IsReset):
                    ChooseSessionCommand.RaiseCanExecuteChanged();
                    EditEventCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(ClientRaceController.IsRunning):
                    ManualStartCommand.RaiseCanExecuteChanged();
                    break;
                // Prints the finished race only while auto print on reset is on; otherwise the
                // FinishedHeat change is ignored.
                case nameof(ClientRaceController.FinishedHeat) when ClientSettings.Instance.AutoPrintOnReset:
                    _ = RaceDataViewModel.PrintFinishedRaceAsync(ClientRaceController, _commandService.ShowReportFromAutoCommand);
                    break;
            }
        }

        private void UpdateLanes()
        {
            // Example: lanes 1 to 8 with Reversed give 8, 7, …, 1; any other order gives 1 to 8.
            Lanes = new ObservableCollection<ClientLaneController>(OnScreenLaneOrder == LaneMapping.Reversed
                ? ClientRaceController.Lanes.OrderByDescending(l => l.LaneNumber)
                : ClientRaceController.Lanes.OrderBy(l => l.LaneNumber));
        }

        /// <summary>The race screen's shortcuts (KeyGestures); a lane chord is followed by the lane's digit (0: lane 10 when there is no lane 0).</summary>
        private List<InputBinding> CreateKeyBindings()
        {
            var bindings = new List<InputBinding>
            {
                new KeyBinding(ClientRaceController.NextEventCommand, KeyGestures.NextEventNavigationGesture),
                new KeyBinding(ClientRaceController.PreviousEventCommand, KeyGestures.PrevEventNavigationGesture),
                new KeyBinding(ClientRaceController.NextHeatCommand, KeyGestures.NextHeatNavigationGesture),
                new KeyBinding(ClientRaceController.PreviousHeatCommand, KeyGestures.PrevHeatNavigationGesture),
                new KeyBinding(ManualStartCommand, KeyGestures.ManualStartGesture),
                new KeyBinding(RequestResetCommand, KeyGestures.ResetGesture),
                new KeyBinding(ClientRaceController.SplitArmAllCommand, KeyGestures.SplitArmAllGesture),
                new KeyBinding(ClientRaceController.FinishArmAllCommand, KeyGestures.FinishArmAllGesture),
                new KeyBinding(ClientRaceController.ScoreboardClearLanesCommand, KeyGestures.ScoreboardClearLanesGesture)
            };
            // Each chord gets ten bindings, digits 0 to 9, so the 8 chords add 80 sequence
            // bindings to the 9 plain ones.
            foreach (var (modifiers, key, command) in LaneChords)
            {
                for (var digit = 0; digit <= 9; digit++)
                {
                    // Copied for the lambda because the loop variable is shared across iterations;
                    // Key.D0 plus the digit gives Key.D0 to Key.D9, which are consecutive values
                    // of the Key enum.
                    var laneNumber = digit;
                    bindings.Add(new KeySequenceBinding(new DelegateCommand(() => ExecuteLaneCommand(laneNumber, command)),
                        new KeySequenceGesture(modifiers, key, (Key)((int)Key.D0 + digit))));
                }
            }

            return bindings;
        }

        private void ExecuteLaneCommand(int laneNumber, Func<ClientLaneController, DelegateCommand> command)
        {
            // Only active lanes match; digit 0 falls back to active lane 10 when there is no
            // active lane 0. Example: Ctrl+L then 0 on a ten-lane pool numbered 1 to 10 toggles
            // lane 10.
            var lane = ClientRaceController.Lanes.FirstOrDefault(l => l.IsActive && l.LaneNumber == laneNumber)
                       ?? (laneNumber == 0 ? ClientRaceController.Lanes.FirstOrDefault(l => l.IsActive && l.LaneNumber == 10) : null);
            // A digit with no matching active lane does nothing.
            if (lane == null)
            {
                return;
            }

            // Refreshes the lane's command states first, so CanExecute reflects the lane as it is
            // now; a disabled command is skipped without notice.
            lane.UpdateCommands();
            if (command(lane).CanExecute())
            {
                command(lane).Execute();
            }
        }
    }
}
