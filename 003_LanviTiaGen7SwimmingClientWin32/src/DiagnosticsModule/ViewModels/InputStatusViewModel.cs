/*
 * Drives a diagnostics page that shows live input readings for every lane and start node of the
 * current course, and lets the user run timer tests. PopulateDataItems is queued on the UI thread
 * from the constructor. It reads the backplane type, builds twenty lane rows plus start node lists
 * (one placeholder per end for a parallel backplane, or entries from the serial course
 * configuration file), and then RefreshDisplay hides rows beyond the pool's lane count. Entering
 * diagnostics subscribes OnAdcStreamValuesEvent, which routes each streamed reading to a lane row,
 * a start node or the timer start input; leaving unsubscribes and stops any running streams. The
 * stream, step-response and speedlight commands share the CanChangeStreamState, StreamsRunning and
 * SlowStepRunning flags, and UpdateCommands must run after those change so the buttons
 * re-evaluate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Models;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpOverlay;

using Microsoft.Extensions.Logging;

using MoreLinq;

using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.ViewModels
{
    /// <summary>
    /// View model for Prism region navigation: every navigation request is accepted, and each
    /// arrival redraws the lane rows for the current session. Timer calls go through TimerClient,
    /// and the start and end of long steps are broadcast with DiagnosticsChangedRunningEvent so the
    /// rest of the client knows diagnostics are busy.
    /// </summary>
    public class InputStatusViewModel : ModelBase, INavigationAware, IActiveAware
    {
        private readonly ClientSettings _clientSettings;
        private readonly IContainerProvider _containerProvider;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IExecute _execute;
        private readonly ILogger<InputStatusViewModel> _logger;
        private readonly ITimerClientManager _timerClientManager;
        private DelegateCommand<int?> _adcClearFarLaneCommand;
        private DelegateCommand<object> _adcClearFarLaneItemCommand;
        private DelegateCommand<int?> _adcClearNearLaneCommand;
        private DelegateCommand<object> _adcClearNearLaneItemCommand;
        private BackplaneType _backplaneType;
        /// <summary>
        /// False while a stream start or stop call is in flight; the stream, step and flash
        /// predicates all require it to be true.
        /// </summary>
        private bool _canChangeStreamState;
        /// <summary>
        /// Serial course configuration matching _currentConfigId. It stays null for a parallel
        /// backplane or when no course matches, which keeps FlashSpeedlightCommand disabled.
        /// </summary>
        private CourseMapping _currentConfig;
        /// <summary>
        /// Course configuration id reported by the timer for the current course; it selects the
        /// entry from the downloaded configuration file.
        /// </summary>
        private int _currentConfigId;
        private Session _currentSession;
        private int _farEndSegmentId;
        private ObservableCollection<StartNodeStatus> _farEndStarts;
        private DelegateCommand<int?> _flashSpeedlightCommand;
        private bool _hasRunOnce;
        private HelpDictionary _helpDictionary;
        private int _iconSize;
        private InputStatusTestMode _inputStatusTestMode;
        private bool _isActive;
        private bool _isDemoMode;
        private bool _isReset;
        private ObservableCollection<LaneInputStatus> _lanes;
        private ListCollectionView _lanesView;
        private Thickness _leftIconSizeMargin;
        private int _nearEndSegmentId;
        private ObservableCollection<StartNodeStatus> _nearEndStarts;
        private System.Runtime.CompilerServices.ConfiguredTaskAwaitable _populateDataTask;
        private Thickness _rightIconSizeMargin;
        private int _rowSize;
        private DelegateCommand _runSlowStepCommand;
        private bool _showClearButton;
        private bool _showDetectPlugStatusButton;
        /// <summary>
        /// True from the start of a step-response run until detected types are assigned or the run
        /// fails.
        /// </summary>
        private bool _slowStepRunning;
        private DelegateCommand _startAdcStreamsCommand;
        private DelegateCommand _stopAdcStreamsCommand;
        private bool _streamsRunning;
        private PlugState _timerPlugState;
        private InputState _timerStartState;
        private byte _timerStartValue;

        /// <summary>
        /// Wires event subscriptions and command state, then queues PopulateDataItems without
        /// waiting, so Lanes and the start node lists are still null when the constructor returns.
        /// Race start and reset events keep IsReset current after its initial value is read from
        /// the shared ClientRaceController.
        /// </summary>
        public InputStatusViewModel(ITimerClientManager timerClientManager, IContainerProvider containerProvider, IEventAggregator eventAggregator, IDialogService dialogService, IExecute execute,
            ILogger<InputStatusViewModel> logger)
        {
            _timerClientManager = timerClientManager;
            _containerProvider = containerProvider;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _execute = execute;
            _logger = logger;

            HelpDictionary = new HelpDictionary();

            IsActiveChanged += OnIsActiveChanged;

            _eventAggregator.GetEvent<RaceStartedEvent>().Subscribe(RaceStarted, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RaceResetEvent>().Subscribe(RaceReset, ThreadOption.UIThread);

            IsReset = _containerProvider.Resolve<ClientRaceController>().IsReset;

            CanChangeStreamState = true;
            // Creates the four lazily built commands and sets their initial enabled state.
            UpdateCommands();

            // The event carries a flag that is true when leaving diagnostics and false when
            // entering; EnteringOrLeavingDiagnostics handles both cases.
            _eventAggregator.GetEvent<DiagnosticsExitedEvent>().Subscribe(EnteringOrLeavingDiagnostics, ThreadOption.UIThread);
            IsDemoMode = ClientSettings.Instance.IsDemo;

            // The returned task is not awaited; failures inside PopulateDataItems are logged
            // there.
            _execute.OnUIThreadAsync(PopulateDataItems).ConfigureAwait(false);

            ShowClearButton = false;
        }

        /// <summary>
        /// Clears every input of one far-end lane, with the lane number as the command parameter.
        /// ObservesCanExecute ties the enabled state directly to StreamsRunning, so clearing is
        /// possible only while streams run.
        /// </summary>
        public DelegateCommand<int?> AdcClearFarLaneCommand =>
            _adcClearFarLaneCommand
            ?? (_adcClearFarLaneCommand =
                new DelegateCommand<int?>(lane => { AdcClearLane(lane, TimingEventEnd.FarEnd); }, CanClear).ObservesCanExecute(() => StreamsRunning));

        /// <summary>
        /// Clears one input type on a far-end lane; the parameter must be an object array holding
        /// the lane and a TimingEventType, as unpacked by AdcClearLaneItem.
        /// </summary>
        public DelegateCommand<object> AdcClearFarLaneItemCommand =>
            _adcClearFarLaneItemCommand
            ?? (_adcClearFarLaneItemCommand = new DelegateCommand<object>(parameter => { AdcClearLaneItem(parameter, TimingEventEnd.FarEnd); }, CanClear).ObservesCanExecute(() => StreamsRunning));

        /// <summary>
        /// Near-end counterpart of AdcClearFarLaneCommand.
        /// </summary>
        public DelegateCommand<int?> AdcClearNearLaneCommand =>
            _adcClearNearLaneCommand
            ?? (_adcClearNearLaneCommand =
                new DelegateCommand<int?>(lane => { AdcClearLane(lane, TimingEventEnd.NearEnd); }, CanClear).ObservesCanExecute(() => StreamsRunning));

        /// <summary>
        /// Near-end counterpart of AdcClearFarLaneItemCommand.
        /// </summary>
        public DelegateCommand<object> AdcClearNearLaneItemCommand =>
            _adcClearNearLaneItemCommand
            ?? (_adcClearNearLaneItemCommand =
                new DelegateCommand<object>(parameter => { AdcClearLaneItem(parameter, TimingEventEnd.NearEnd); }, CanClear).ObservesCanExecute(() => StreamsRunning));

        /// <summary>
        /// Set from the server info during population, and a change re-evaluates the commands. The
        /// value decides how OnAdcStreamValuesEvent routes readings that match no lane row.
        /// </summary>
        public BackplaneType BackplaneType
        {
            get => _backplaneType;
            set
            {
                if (!SetProperty(ref _backplaneType, value))
                    return;

                UpdateCommands();
            }
        }

        /// <summary>
        /// Shared gate for the stream, step and flash commands, read by their Can predicates.
        /// </summary>
        public bool CanChangeStreamState
        {
            get => _canChangeStreamState;
            set => SetProperty(ref _canChangeStreamState, value);
        }

        public Session CurrentSession
        {
            get => _currentSession;
            set => SetProperty(ref _currentSession, value);
        }

        /// <summary>
        /// Stored one higher than the far-end segment id in the serial configuration; it stays 0
        /// when there is no far-end lane mapping.
        /// </summary>
        public int FarEndSegmentId
        {
            get => _farEndSegmentId;
            set => SetProperty(ref _farEndSegmentId, value);
        }

        /// <summary>
        /// Start nodes shown for the far end: one placeholder entry for a parallel backplane, or
        /// one entry per touchpad or touch wall start node address in a serial configuration.
        /// </summary>
        public ObservableCollection<StartNodeStatus> FarEndStarts
        {
            get => _farEndStarts;
            set => SetProperty(ref _farEndStarts, value);
        }

        /// <summary>
        /// Flashes the speedlights of one segment. Besides the explicit UpdateCommands calls,
        /// ObservesProperty re-queries the enabled state whenever StreamsRunning changes.
        /// </summary>
        public DelegateCommand<int?> FlashSpeedlightCommand =>
            _flashSpeedlightCommand
            ?? (_flashSpeedlightCommand =
                new DelegateCommand<int?>(FlashSpeedlight, CanFlashSpeedlight).ObservesProperty(() => StreamsRunning));

        public string HeaderInfo => Resources.InputStatus;

        public HelpDictionary HelpDictionary
        {
            get => _helpDictionary;
            set => SetProperty(ref _helpDictionary, value);
        }

        /// <summary>
        /// A changed size also rebuilds the left and right margins so icons are offset by the same
        /// amount; an unchanged value skips that step.
        /// </summary>
        public int IconSize
        {
            get => _iconSize;
            set
            {
                if (!SetProperty(ref _iconSize, value))
                    return;

                LeftIconSizeMargin = new Thickness(IconSize, 0, 0, 0);
                RightIconSizeMargin = new Thickness(0, 0, IconSize, 0);
            }
        }

        public InputStatusTestMode InputStatusTestMode
        {
            get => _inputStatusTestMode;
            set => SetProperty(ref _inputStatusTestMode, value);
        }

        public bool IsDemoMode
        {
            get => _isDemoMode;
            set => SetProperty(ref _isDemoMode, value);
        }

        /// <summary>
        /// True after a race reset and false once a race starts; it is also re-read from
        /// ClientRaceController whenever diagnostics is entered or left.
        /// </summary>
        public bool IsReset
        {
            get => _isReset;
            set => SetProperty(ref _isReset, value);
        }

        /// <summary>
        /// Once populated, it always holds twenty rows with lane numbers 1 to 20; lanes above the
        /// pool size are hidden rather than removed.
        /// </summary>
        public ObservableCollection<LaneInputStatus> Lanes
        {
            get => _lanes;
            set => SetProperty(ref _lanes, value);
        }

        /// <summary>
        /// Filtered view over Lanes that the page binds to; after changing IsHidden, call Refresh
        /// so the filter runs again.
        /// </summary>
        public ListCollectionView LanesView
        {
            get => _lanesView;
            set => SetProperty(ref _lanesView, value);
        }

        public Thickness LeftIconSizeMargin
        {
            get => _leftIconSizeMargin;
            set => SetProperty(ref _leftIconSizeMargin, value);
        }

        /// <summary>
        /// Stored one higher than the near-end segment id in the serial configuration; it stays 0
        /// without a near-end lane mapping.
        /// </summary>
        public int NearEndSegmentId
        {
            get => _nearEndSegmentId;
            set => SetProperty(ref _nearEndSegmentId, value);
        }

        public ObservableCollection<StartNodeStatus> NearEndStarts
        {
            get => _nearEndStarts;
            set => SetProperty(ref _nearEndStarts, value);
        }

        public Thickness RightIconSizeMargin
        {
            get => _rightIconSizeMargin;
            set => SetProperty(ref _rightIconSizeMargin, value);
        }

        public int RowSize
        {
            get => _rowSize;
            set => SetProperty(ref _rowSize, value);
        }

        /// <summary>
        /// Runs the step-response test that detects which input type is wired to each lane input.
        /// </summary>
        public DelegateCommand RunSlowStepCommand => _runSlowStepCommand ?? (_runSlowStepCommand = new DelegateCommand(RunStepResponse, CanRunSlowStep));

        /// <summary>
        /// Shown only while streams run in RequireContinuousPush mode.
        /// </summary>
        public bool ShowClearButton
        {
            get => _showClearButton;
            set => SetProperty(ref _showClearButton, value);
        }

        /// <summary>
        /// For a parallel backplane it is shown only in demo mode. For a serial backplane it is
        /// shown when a matching course exists and is neither the cable harness nor the
        /// disconnected pseudo course.
        /// </summary>
        public bool ShowDetectPlugStatusButton
        {
            get => _showDetectPlugStatusButton;
            set => SetProperty(ref _showDetectPlugStatusButton, value);
        }

        public bool SlowStepRunning
        {
            get => _slowStepRunning;
            set => SetProperty(ref _slowStepRunning, value);
        }

        public DelegateCommand StartAdcStreamsCommand =>
            _startAdcStreamsCommand ?? (_startAdcStreamsCommand = new DelegateCommand(StartAdcStreams, CanStartAdcStreams));

        public DelegateCommand StopAdcStreamsCommand => _stopAdcStreamsCommand ?? (_stopAdcStreamsCommand = new DelegateCommand(StopAdcStreams, CanStopAdcStreams));

        /// <summary>
        /// Becomes true once the timer accepts the stream start, and false again after a successful
        /// stop or when leaving diagnostics with streams running.
        /// </summary>
        public bool StreamsRunning
        {
            get => _streamsRunning;
            set => SetProperty(ref _streamsRunning, value);
        }

        /// <summary>
        /// Looked up on every access, so each call goes to whatever connection is current at that
        /// moment.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        public PlugState TimerPlugState
        {
            get => _timerPlugState;
            set => SetProperty(ref _timerPlugState, value);
        }

        /// <summary>
        /// Reading of the timer's own start input, fed by stream events whose low seven lane bits
        /// equal 127.
        /// </summary>
        public InputState TimerStartState
        {
            get => _timerStartState;
            set => SetProperty(ref _timerStartState, value);
        }

        public byte TimerStartValue
        {
            get => _timerStartValue;
            set => SetProperty(ref _timerStartValue, value);
        }

        #region IActiveAware

        /// <summary>
        /// Raises IsActiveChanged only when the value actually changes.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value == _isActive)
                    return;

                _isActive = value;
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsActiveChanged;

        #endregion IActiveAware

        #region INavigationAware

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Each arrival clears readings and reapplies lane visibility and numbering from the
        /// current session.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            RefreshDisplay();
        }

        #endregion INavigationAware

        /// <summary>
        /// Asks the timer to clear all readings of one lane at the given end of the current course;
        /// a null lane goes out as 0. Because the method is async void, failures are only logged.
        /// </summary>
        private async void AdcClearLane(int? lane, TimingEventEnd end)
        {
            try
            {
                await TimerClient.ClearAdcLaneAsync(new ClearAdcLaneInfo(ClientConstants.CurrentCourseId, end, lane.GetValueOrDefault()));
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Expects args[0] to be something whose text parses as a short lane number, and args[1] a
        /// boxed TimingEventType. Example: { "3", TimingEventType.Pad } clears the pad of lane 3,
        /// while text such as "x" yields lane 0. A parameter that is not an object array is
        /// ignored.
        /// </summary>
        private async void AdcClearLaneItem(object parameter, TimingEventEnd end)
        {
            if (!(parameter is object[] args))
                return;

            if (!short.TryParse(args[0].ToString(), out var lane))
            {
                lane = 0;
            }

            // args[1] must hold a boxed TimingEventType for this cast to succeed.
            var type = (TimingEventType) args[1];

            try
            {
                await TimerClient.ClearAdcLaneTypeAsync(new ClearAdcLaneTypeInfo(ClientConstants.CurrentCourseId, end, lane, type));
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Final stage of a real step-response run. It fetches the detection results, ends the
        /// running state, and copies each detected input type into the lane row with the same lane
        /// number. The inner join drops results whose lane number has no row and leaves rows
        /// without a result untouched; each result updates only the end it names.
        /// </summary>
        private async Task AssignDetectedTypes()
        {
            try
            {
                var statusList = await TimerClient.GetLaneDetectionStatusAsync(ClientConstants.CurrentCourseId);
                // The running state ends as soon as the results arrive, before they are applied to
                // the rows.
                SlowStepRunning = false;
                UpdateCommands();

                foreach (var (detectionStatus, inputStatus) in statusList.ToList().Join(Lanes, detectionStatus => detectionStatus.LaneNumber, status => status.LaneNumber, (detectionStatus, inputStatus) => (detectionStatus, inputStatus)))
                {
                    inputStatus.SetDetectedType(detectionStatus.End, TimingEventType.Pad, detectionStatus.DetectedPadInputType);
                    inputStatus.SetDetectedType(detectionStatus.End, TimingEventType.ButtonA, detectionStatus.DetectedButtonAInputType);
                    inputStatus.SetDetectedType(detectionStatus.End, TimingEventType.ButtonB, detectionStatus.DetectedButtonBInputType);
                    inputStatus.SetDetectedType(detectionStatus.End, TimingEventType.ButtonC, detectionStatus.DetectedButtonCInputType);
                    inputStatus.SetDetectedType(detectionStatus.End, TimingEventType.Relay, detectionStatus.DetectedRelayInputType);
                    inputStatus.SetDetectedType(detectionStatus.End, TimingEventType.Start, detectionStatus.DetectedStartInputType);
                }

                // Tells the rest of the client that diagnostics are idle again; a failure does the
                // same after logging.
                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(false);
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
                SlowStepRunning = false;
                UpdateCommands();
                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Two overloads serve the int? and object commands; both follow StreamsRunning.
        /// </summary>
        private bool CanClear(int? arg) => StreamsRunning;

        private bool CanClear(object arg) => StreamsRunning;

        /// <summary>
        /// Flashing requires streams to be idle, no step run in progress and a loaded serial course
        /// configuration.
        /// </summary>
        private bool CanFlashSpeedlight(int? parameter) => CanChangeStreamState && !StreamsRunning && !SlowStepRunning && _currentConfig != null;

        /// <summary>
        /// Step response and stream start are mutually exclusive with running streams and with each
        /// other.
        /// </summary>
        private bool CanRunSlowStep() => CanChangeStreamState && !StreamsRunning && !SlowStepRunning;

        private bool CanStartAdcStreams() => CanChangeStreamState && !StreamsRunning && !SlowStepRunning;

        /// <summary>
        /// Stopping only requires running streams and no start or stop call in flight.
        /// </summary>
        private bool CanStopAdcStreams() => CanChangeStreamState && StreamsRunning;

        /// <summary>
        /// Handles DiagnosticsExitedEvent, where leaving is true on exit and false on entry. On
        /// entry it subscribes the stream handlers on the UI thread and refreshes the display; on
        /// exit it undoes the subscriptions and stops any running streams.
        /// </summary>
        private async void EnteringOrLeavingDiagnostics(bool leaving)
        {
            try
            {
                // Re-synchronised with the race controller on both entry and exit.
                IsReset = _containerProvider.Resolve<ClientRaceController>().IsReset;

                if (leaving)
                {
                    // The stream handlers subscribed on entry are dropped on every exit, then
                    // running streams are stopped and measure mode restored, so the timer is never
                    // left streaming after the page is gone.
                    _eventAggregator.GetEvent<AdcStreamValuesEvent>().Unsubscribe(OnAdcStreamValuesEvent);
                    _eventAggregator.GetEvent<AdcClearValuesEvent>().Unsubscribe(OnAdcClearValuesEvent);
                    if (StreamsRunning)
                    {
                        await TimerClient.StopAdcStreamsAsync(new StopAdcStreamsInfo(ClientConstants.CurrentCourseId));
                        // Measure mode is restored with all three flags true, the same call that
                        // StopAdcStreams makes.
                        await TimerClient.SetMeasureModeAsync(new MeasureModeInfo(ClientConstants.CurrentCourseId, true, true, true));
                        StreamsRunning = false;
                    }

                    UpdateCommands();
                    _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(false);
                }
                else
                {
                    // Stream readings and clear broadcasts are handled only between entry and exit
                    // of diagnostics.
                    _eventAggregator.GetEvent<AdcStreamValuesEvent>().Subscribe(OnAdcStreamValuesEvent, ThreadOption.UIThread);
                    _eventAggregator.GetEvent<AdcClearValuesEvent>().Subscribe(OnAdcClearValuesEvent, ThreadOption.UIThread);
                    RefreshDisplay();
                }

                _hasRunOnce = false;
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Predicate for LanesView: items that are not LaneInputStatus are excluded, and a lane row
        /// is shown only while IsHidden is false.
        /// </summary>
        private bool Filter(object obj)
        {
            if (!(obj is LaneInputStatus status))
                return false;

            return !status.IsHidden;
        }

        /// <summary>
        /// The parameter is the segment id, sent to the timer as a byte; a null parameter does
        /// nothing. Good and bad lanes are shown as the timer reports them, but missing lanes are
        /// limited to lanes mapped on that segment in _currentConfig. Example: segment 0 is the
        /// near end with lanes 1 to 8, and the timer reports lanes 3 and 12 missing, so only lane 3
        /// is shown. A segment id matching neither end leaves the missing list empty.
        /// </summary>
        private async void FlashSpeedlight(int? parameter)
        {
            if (!parameter.HasValue)
                return;

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the result dialog is
                // opened from there.
                var results = await TimerClient.FlashSpeedlightSegmentAsync((byte) parameter.Value).ConfigureAwait(true);
                var good = results.GoodLanes;
                var bad = results.BadLanes;
                var lanesForSegment = new List<int>();
                if (_currentConfig.NearEndSegmentId == parameter.Value)
                {
                    lanesForSegment = _currentConfig.NearEndSegment.LaneMappings.Select(x => x.LaneNumber).ToList();
                }
                else if (_currentConfig.FarEndSegmentId == parameter.Value)
                {
                    lanesForSegment = _currentConfig.FarEndSegment.LaneMappings.Select(x => x.LaneNumber).ToList();
                }

                var missing = results.MissingLanes.Intersect(lanesForSegment).ToList();
                var vm = new SpeedlightTestResultsViewModel
                {
                    GoodLanes = good.ToList(),
                    BadLanes = bad.ToList(),
                    MissingLanes = missing
                };

                await _dialogService.ShowDialogFromViewModelAsync(vm);
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Builds fake detection results for demo mode: two entries per pool lane, near end first
        /// and then far end. One randomly chosen lane and end gets one input reported as Clear.
        /// Example with 8 lanes: the lane is drawn from 1 to 8, far is true when Next(1, 3) returns
        /// 1, and eventType comes from Next(1, 6), which gives 1 to 5.
        /// </summary>
        private List<LaneInputDetectionStatus> GetDemoPlugStates()
        {
            var list = new List<LaneInputDetectionStatus>();
            var session = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession);

            var rnd = new Random();

            // Next's upper bound is exclusive, hence LanesInPool + 1; PerCourseLaneMappings is
            // indexed by course id minus one.
            var lane = rnd.Next(1, session.Settings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool + 1);
            var far = rnd.Next(1, 3) == 1;
            var eventType = rnd.Next(1, 6);

            _logger.LogInformation($"{lane}: {(far ? "Far" : "Near")} {eventType}");

            for (int i = 1; i <= session.Settings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool; ++i)
            {
                var status = new LaneInputDetectionStatus
                {
                    LaneNumber = i,
                    End = TimingEventEnd.NearEnd,
                    DetectedButtonAInputType = lane == i && !far && eventType == 1 ? TimingEventType.Clear : TimingEventType.ButtonA,
                    DetectedButtonBInputType = lane == i && !far && eventType == 2 ? TimingEventType.Clear : TimingEventType.ButtonA,
                    DetectedButtonCInputType = lane == i && !far && eventType == 3 ? TimingEventType.Clear : TimingEventType.ButtonA,
                    DetectedPadInputType = lane == i && !far && eventType == 4 ? TimingEventType.Clear : TimingEventType.Pad,
                    DetectedRelayInputType = lane == i && !far && eventType == 5 ? TimingEventType.Clear : TimingEventType.Relay,
                    DetectedStartInputType = lane == i && !far && eventType == 6 ? TimingEventType.Clear : TimingEventType.ButtonA
                };
                list.Add(status);

                status = new LaneInputDetectionStatus
                {
                    LaneNumber = i,
                    End = TimingEventEnd.FarEnd,
                    DetectedButtonAInputType = lane == i && far && eventType == 1 ? TimingEventType.Clear : TimingEventType.ButtonA,
                    DetectedButtonBInputType = lane == i && far && eventType == 2 ? TimingEventType.Clear : TimingEventType.ButtonA,
                    DetectedButtonCInputType = lane == i && far && eventType == 3 ? TimingEventType.Clear : TimingEventType.ButtonA,
                    DetectedPadInputType = lane == i && far && eventType == 4 ? TimingEventType.Clear : TimingEventType.Pad,
                    DetectedRelayInputType = lane == i && far && eventType == 5 ? TimingEventType.Clear : TimingEventType.Relay,
                    DetectedStartInputType = lane == i && far && eventType == 6 ? TimingEventType.Clear : TimingEventType.ButtonA
                };
                list.Add(status);
            }

            return list;
        }

        /// <summary>
        /// Any clear broadcast from the timer wipes the displayed values of every lane row.
        /// </summary>
        private void OnAdcClearValuesEvent(AdcClearValuesEventInfo values)
        {
            Lanes.ForEach(l => l.ClearAllValues());
        }

        /// <summary>
        /// Routes each streamed reading by its lane byte: values up to 127 are near end and higher
        /// ones far end, and the low seven bits give the lane. Example: 130 is far-end lane 2, and
        /// 127 or 255 is the timer start input. Only the six input types listed below are handled.
        /// A matching lane row gets the value and state; otherwise the backplane type decides
        /// between the start nodes and the timer start.
        /// </summary>
        private void OnAdcStreamValuesEvent(AdcStreamValuesEventInfo info)
        {
            // A null or empty batch is ignored.
            if (info.Events?.Any() != true)
                return;

            foreach (var adcEvent in info.Events)
            {
                if (adcEvent.CourseId != ClientConstants.CurrentCourseId)
                    return;

                var endType = adcEvent.LaneNumber <= 127 ? TimingEventEnd.NearEnd : TimingEventEnd.FarEnd;

                switch (adcEvent.MessageType)
                {
                    case TimingEventType.Pad:
                    case TimingEventType.ButtonA:
                    case TimingEventType.ButtonB:
                    case TimingEventType.ButtonC:
                    case TimingEventType.Relay:
                    case TimingEventType.Start:
                        var messageType = adcEvent.MessageType;

                        // Lane rows exist only for numbers 1 to 20, so lane bits 0 and 127 always
                        // fall through to the start node branches.
                        var status = Lanes.FirstOrDefault(l => l.LaneNumber == (adcEvent.LaneNumber & 127));

                        if (status != null)
                        {
                            status.SetValue(endType, messageType, adcEvent.NewValue);
                            status.SetState(endType, messageType, adcEvent.State);
                        }
                        else if (BackplaneType == BackplaneType.Parallel)
                        {
                            // On a parallel backplane, lane 0 stands for the end's single start
                            // node, which PopulateDataItems created as a placeholder.
                            if ((adcEvent.LaneNumber & 127) == 0)
                            {
                                // start node status
                                StartNodeStatus node = null;
                                switch (endType)
                                {
                                    case TimingEventEnd.NearEnd:
                                        node = NearEndStarts.FirstOrDefault();
                                        break;
                                    case TimingEventEnd.FarEnd:
                                        node = FarEndStarts.FirstOrDefault();
                                        break;
                                }

                                if (node != null)
                                {
                                    node.Value = adcEvent.NewValue;
                                    node.State = adcEvent.State;
                                }
                            }
                            else if ((adcEvent.LaneNumber & 127) == 127)
                            {
                                TimerStartState = adcEvent.State;
                                TimerStartValue = adcEvent.NewValue;
                            }
                        }
                        else
                        {
                            // On a serial backplane, lane bits 127 still mean the timer start
                            // input; any other reading without a lane row is looked up as a start
                            // node.
                            if ((adcEvent.LaneNumber & 127) == 127)
                            {
                                TimerStartState = adcEvent.State;
                                TimerStartValue = adcEvent.NewValue;
                            }
                            else // see if its in the start node lists
                            {
                                // Serial start nodes are matched by node address rather than lane,
                                // searching near-end entries before far-end ones.
                                var node = NearEndStarts.Union(FarEndStarts).FirstOrDefault(s => s.Id == adcEvent.Address);
                                if (node != null)
                                {
                                    node.Value = adcEvent.NewValue;
                                    node.State = adcEvent.State;
                                }
                            }
                        }

                        break;
                    default:
                        return;
                }
            }
        }

        private void OnIsActiveChanged(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Builds all display collections: start nodes according to the backplane, then twenty lane
        /// rows marked as all detected, and finally applies the session through RefreshDisplay. Any
        /// failure is logged and leaves whatever was built up to that point.
        /// </summary>
        private async Task PopulateDataItems()
        {
            try
            {
                BackplaneType = TimerClient.ServerInfo.BackplaneType;

                Lanes = new ObservableCollection<LaneInputStatus>();
                NearEndStarts = new ObservableCollection<StartNodeStatus>();
                FarEndStarts = new ObservableCollection<StartNodeStatus>();

                // The view wraps this particular Lanes instance, so assigning a new collection to
                // Lanes later would also need a new view.
                LanesView = new ListCollectionView(Lanes);
                // Adding to the view's Filter keeps any filter already on it. With none set it just
                // becomes Filter. Only rows whose IsHidden is false are shown.
                LanesView.Filter += Filter;

                if (BackplaneType == BackplaneType.Parallel)
                {
                    // A parallel backplane has no configuration file; each end gets one
                    // placeholder start node that lane-0 stream readings update.
                    ShowDetectPlugStatusButton = ClientSettings.Instance.IsDemo;
                    NearEndStarts.Add(new StartNodeStatus());
                    FarEndStarts.Add(new StartNodeStatus());
                }
                else if (BackplaneType == BackplaneType.Serial)
                {
                    // For a serial backplane, the course's configuration id selects the matching
                    // course from the configuration file downloaded below.
                    _currentConfigId = await TimerClient.GetCurrentSerialCourseConfigAsync(new GetCurrentCourseSerialCourseConfigInfo(ClientConstants.CurrentCourseId));

                    var bytes = new List<byte>();

                    // The file arrives as an async stream of chunks; only the third tuple element,
                    // the data, is kept and appended in arrival order.
                    var data = TimerClient.GetCurrentSerialConfigFileAsync();
                    await foreach (var (_, _, chunk) in data)
                    {
                        var byteArray = chunk as byte[] ?? chunk.ToArray();

                        bytes.AddRange(byteArray);
                    }

                    // The text to deserialize starts at the first byte with value 123, and
                    // anything before it is skipped. With no such byte the configuration is
                    // treated as absent and flashing stays disabled.
                    var index = bytes.FindIndex(0, b => b == 123);
                    if (index == -1)
                    {
                        ShowDetectPlugStatusButton = false;
                        FlashSpeedlightCommand.RaiseCanExecuteChanged();
                    }
                    else
                    {
                        var config = SerialSystemNodeConfiguration.Deserialize(Encoding.UTF8.GetString(bytes.Skip(index).ToArray()));
                        // Null when the file deserializes to nothing, has no courses, or has none
                        // with the current id.
                        _currentConfig = config?.Courses?.FirstOrDefault(c => c.Id == _currentConfigId);
                        if (_currentConfig != null)
                        {
                            ShowDetectPlugStatusButton = _currentConfig.Id != SerialSystemNodeConfiguration.CableHarnessPseudoId &&
                                                         _currentConfig.Id != SerialSystemNodeConfiguration.DisconnectedSystemPseudoId;

                            if (_currentConfig?.NearEndSegment?.LaneMappings != null)
                            {
                                NearEndSegmentId = _currentConfig.NearEndSegmentId + 1;
                                // Only touchpad and touch wall start nodes become start node rows,
                                // keyed by their address.
                                foreach (var node in _currentConfig.NearEndSegment.LaneMappings.Where(node =>
                                    node.NodeType == ProductTypeGen7.LanviTiaGen7TouchpadNode || node.NodeType == ProductTypeGen7.LanviTiaGen7TouchWallStartNode))
                                {
                                    NearEndStarts.Add(new StartNodeStatus
                                    {
                                        Id = node.Address
                                    });
                                }
                            }

                            if (_currentConfig?.FarEndSegment?.LaneMappings != null)
                            {
                                FarEndSegmentId = _currentConfig.FarEndSegmentId + 1;
                                foreach (var node in _currentConfig.FarEndSegment.LaneMappings.Where(node =>
                                    node.NodeType == ProductTypeGen7.LanviTiaGen7TouchpadNode || node.NodeType == ProductTypeGen7.LanviTiaGen7TouchWallStartNode))
                                {
                                    FarEndStarts.Add(new StartNodeStatus
                                    {
                                        Id = node.Address
                                    });
                                }
                            }
                        }
                        else
                        {
                            ShowDetectPlugStatusButton = false;
                        }
                    }
                }

                // Twenty rows are created regardless of pool size; RefreshDisplay hides the
                // surplus.
                for (int i = 1; i <= 20; i++)
                {
                    var status = new LaneInputStatus
                    {
                        LaneNumber = i
                    };
                    status.SetAllDetected();
                    Lanes.Add(status);
                }

                RefreshDisplay();
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Race events arrive on the UI thread and only toggle IsReset.
        /// </summary>
        private void RaceReset(RaceResetEventInfo info)
        {
            IsReset = true;
        }

        private void RaceStarted(RaceStartedEventInfo info)
        {
            IsReset = false;
        }

        /// <summary>
        /// Reapplies the current session to the lane rows: it clears values, hides lanes beyond the
        /// pool's lane count and sets the displayed number. Example: with 8 lanes, rows 9 to 20 are
        /// hidden, and with FirstLane set to None, lane 1 is displayed as 0. It needs the Lanes and
        /// LanesView built by PopulateDataItems.
        /// </summary>
        private void RefreshDisplay()
        {
            var currentSession = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession);

            Lanes.ForEach(l =>
            {
                l.ClearAllValues();
                l.IsHidden = l.LaneNumber > currentSession.Settings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool;
                l.DisplayLaneNumber = currentSession.Settings.FirstLane == FirstLane.None ? l.LaneNumber - 1 : l.LaneNumber;
            });

            SetRowSize();

            // Refresh re-runs Filter so that the IsHidden changes take effect.
            LanesView.Refresh();

            UpdateCommands();
        }

        /// <summary>
        /// Runs step-response detection. Against a real timer it resets all readings and start
        /// nodes, marks the run as busy, refreshes start node plug states, waits 500 ms, and reads
        /// the connected devices to set plug states. It then starts the step response, waits 2500
        /// ms and hands over to AssignDetectedTypes, which clears the busy state. In demo mode the
        /// same outcome is faked locally.
        /// </summary>
        private async void RunStepResponse()
        {
            if (!ClientSettings.Instance.IsDemo)
            {
                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(true);

                foreach (var lane in Lanes)
                {
                    lane.ClearAllValues();
                    lane.ClearAllDetected();
                }

                foreach (var node in NearEndStarts.Union(FarEndStarts))
                {
                    node.PlugState = PlugState.Unknown;
                    node.State = InputState.ContactOpen;
                    node.Value = 0;
                }

                SlowStepRunning = true;
                UpdateCommands();

                try
                {
                    await TimerClient.RefreshStartNodePlugStatesAsync(ClientConstants.CurrentCourseId);
                    await Task.Delay(500);
                    // Only touchpad nodes are considered, cast to the serial device type; each is
                    // matched by address in the start node list of its own end, and an unmatched
                    // node is skipped.
                    var nodes = await TimerClient.GetConnectedDevicesAsync();
                    foreach (var startNode in nodes.Where(d => d.ProductGroup == ProductTypeGen7.LanviTiaGen7TouchpadNode).Cast<Gen7DeviceNodeSerialConnect>())
                    {
                        StartNodeStatus startNodeStatus = null;
                        if (startNode.End == TimingEventEnd.NearEnd)
                        {
                            startNodeStatus = NearEndStarts.FirstOrDefault(d => d.Id == startNode.Address);
                        }
                        else if (startNode.End == TimingEventEnd.FarEnd)
                        {
                            startNodeStatus = FarEndStarts.FirstOrDefault(d => d.Id == startNode.Address);
                        }

                        if (startNodeStatus != null)
                        {
                            // A plug that is not connected is shown as Unknown; there is no
                            // separate disconnected state here.
                            startNodeStatus.PlugState = startNode.IsPlugConnected ? PlugState.Connected : PlugState.Unknown;
                        }
                    }

                    await TimerClient.StartStepResponseAsync(new StartStepResponseInfo(ClientConstants.CurrentCourseId, true));

                    // Detection results are read after this fixed wait.
                    await Task.Delay(2500);

                    await AssignDetectedTypes();
                }
                catch (Exception ex)
                {
                    _logger.LogErrorWithCallerName(ex);
                    SlowStepRunning = false;
                    UpdateCommands();
                    _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(false);
                }
            }
            else
            {
                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(true);

                foreach (var laneStatus in Lanes)
                {
                    laneStatus.ClearAllValues();
                    laneStatus.ClearAllDetected();
                }

                foreach (var node in NearEndStarts.Union(FarEndStarts))
                {
                    node.PlugState = PlugState.Unknown;
                    node.State = InputState.ContactOpen;
                    node.Value = 0;
                }

                SlowStepRunning = true;
                UpdateCommands();

                await Task.Delay(2500);

                // In demo mode, the fake detection results are applied like real ones, and both
                // start plug states of each matched lane are set to Unknown.
                var states = GetDemoPlugStates();

                var session = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession);

                var rnd = new Random();

                // A separate random draw picks the lane whose near-end ButtonA gets a closed
                // reading of 70; every other input reads 255 with Error2.
                var lane = rnd.Next(1, session.Settings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool + 1);
                var far = rnd.Next(1, 3) == 1;
                var eventType = rnd.Next(1, 6);

                _logger.LogInformation($"{lane}: {(far ? "Far" : "Near")} {eventType}");

                foreach (var item in states)
                {
                    var status = Lanes.FirstOrDefault(l => l.LaneNumber == item.LaneNumber);

                    if (status != null)
                    {
                        status.SetDetectedType(item.End, TimingEventType.Pad, item.DetectedPadInputType);
                        status.SetDetectedType(item.End, TimingEventType.ButtonA, item.DetectedButtonAInputType);
                        status.SetDetectedType(item.End, TimingEventType.ButtonB, item.DetectedButtonBInputType);
                        status.SetDetectedType(item.End, TimingEventType.ButtonC, item.DetectedButtonCInputType);
                        status.SetDetectedType(item.End, TimingEventType.Relay, item.DetectedRelayInputType);
                        status.SetDetectedType(item.End, TimingEventType.Start, item.DetectedStartInputType);

                        status.NearEndStartPlugState = PlugState.Unknown;
                        status.FarEndStartPlugState = PlugState.Unknown;
                    }

                    // Synthetic readings use the stream encoding, where the lane number gets bit
                    // 128 for the far end; far lane 2 becomes 130, so OnAdcStreamValuesEvent
                    // decodes them like timer data.
                    var updates = new List<AdcChangedEventInfo>();

                    if (item.LaneNumber == lane && item.End == TimingEventEnd.NearEnd)
                    {
                        updates.Add(new AdcChangedEventInfo(1, (byte) (item.LaneNumber | (item.End == TimingEventEnd.FarEnd ? 128 : 0)), TimingEventType.ButtonA, 70,
                            InputState.ContactClosed, 0));
                    }
                    else
                    {
                        updates.Add(new AdcChangedEventInfo(1, (byte) (item.LaneNumber | (item.End == TimingEventEnd.FarEnd ? 128 : 0)), TimingEventType.ButtonA, 255,
                            InputState.Error2, 0));
                    }

                    updates.Add(new AdcChangedEventInfo(1, (byte) (item.LaneNumber | (item.End == TimingEventEnd.FarEnd ? 128 : 0)), TimingEventType.ButtonB, 255,
                        InputState.Error2, 0));
                    updates.Add(new AdcChangedEventInfo(1, (byte) (item.LaneNumber | (item.End == TimingEventEnd.FarEnd ? 128 : 0)), TimingEventType.ButtonC, 255,
                        InputState.Error2, 0));
                    updates.Add(new AdcChangedEventInfo(1, (byte) (item.LaneNumber | (item.End == TimingEventEnd.FarEnd ? 128 : 0)), TimingEventType.Pad, 255,
                        InputState.Error2, 0));
                    updates.Add(new AdcChangedEventInfo(1, (byte) (item.LaneNumber | (item.End == TimingEventEnd.FarEnd ? 128 : 0)), TimingEventType.Start, 255,
                        InputState.Error2, 0));
                    updates.Add(new AdcChangedEventInfo(1, (byte) (item.LaneNumber | (item.End == TimingEventEnd.FarEnd ? 128 : 0)), TimingEventType.Relay, 255,
                        InputState.Error2, 0));


                    // Each lane and end pair is pushed through the normal stream handler as one
                    // batch tagged with course 1.
                    OnAdcStreamValuesEvent(new AdcStreamValuesEventInfo(1, updates));
                }

                SlowStepRunning = false;
                UpdateCommands();

                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Pools of up to 8 lanes use fixed sizes, and larger pools shrink the icons to fit.
        /// Example: 10 lanes give 472 / 10 = 47 by integer division; minus 10 this is an icon size
        /// of 37 and a row size of 41. 20 lanes give 13 and 17.
        /// </summary>
        private void SetRowSize()
        {
            var currentSession = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession);
            if (currentSession.Settings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool <= 8)
            {
                IconSize = 50;
                RowSize = 54;
            }
            else
            {
                IconSize = 472 / currentSession.Settings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool - 10;
                RowSize = IconSize + 4;
            }
        }

        /// <summary>
        /// Announces a running diagnostic, blocks the stream commands, and zeroes lane values,
        /// start nodes and the timer start reading. It then switches the timer's measure mode with
        /// its first flag false, waits 500 ms and starts the streams with the selected test mode.
        /// StreamsRunning becomes true only after the timer accepts. On failure the commands are
        /// unblocked and the running announcement is withdrawn, with StreamsRunning left false.
        /// </summary>
        private async void StartAdcStreams()
        {
            try
            {
                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(true);
                CanChangeStreamState = false;
                UpdateCommands();

                foreach (var lane in Lanes)
                {
                    lane.ClearAllValues();
                }

                foreach (var node in NearEndStarts)
                {
                    node.Value = 0;
                    node.State = InputState.ContactOpen;
                    node.PlugState = PlugState.Unknown;
                }

                foreach (var node in FarEndStarts)
                {
                    node.Value = 0;
                    node.State = InputState.ContactOpen;
                    node.PlugState = PlugState.Unknown;
                }

                TimerStartValue = 0;
                TimerStartState = InputState.ContactOpen;

                await TimerClient.SetMeasureModeAsync(new MeasureModeInfo(ClientConstants.CurrentCourseId, false, true, true));
                await Task.Delay(500);
                await TimerClient.StartAdcStreamsAsync(new StartAdcStreamsInfo(ClientConstants.CurrentCourseId, 2, InputStatusTestMode));

                StreamsRunning = true;
                CanChangeStreamState = true;
                UpdateCommands();

                ShowClearButton = InputStatusTestMode == InputStatusTestMode.RequireContinuousPush;
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
                CanChangeStreamState = true;
                UpdateCommands();
                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(false);
            }
        }

        private async void StopAdcStreams()
        {
            try
            {
                ShowClearButton = false;
                // Blocks the stream commands while the timer is being switched; a failed call
                // enables them again with the streams still marked running.
                CanChangeStreamState = false;
                UpdateCommands();

                // Streams are stopped before measure mode is restored with all flags true;
                // StreamsRunning changes only after both calls succeed.
                await TimerClient.StopAdcStreamsAsync(new StopAdcStreamsInfo(ClientConstants.CurrentCourseId));
                await TimerClient.SetMeasureModeAsync(new MeasureModeInfo(ClientConstants.CurrentCourseId, true, true, true));

                StreamsRunning = false;
                CanChangeStreamState = true;
                UpdateCommands();

                _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Publish(false);
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
                CanChangeStreamState = true;
                UpdateCommands();
            }
        }

        /// <summary>
        /// Re-queries the four buttons whose predicates read the shared flags; call it after
        /// changing CanChangeStreamState, StreamsRunning, SlowStepRunning or _currentConfig. The
        /// clear commands are not listed because they observe StreamsRunning themselves.
        /// </summary>
        private void UpdateCommands()
        {
            StartAdcStreamsCommand.RaiseCanExecuteChanged();
            StopAdcStreamsCommand.RaiseCanExecuteChanged();
            RunSlowStepCommand.RaiseCanExecuteChanged();
            FlashSpeedlightCommand.RaiseCanExecuteChanged();
        }
    }
}
