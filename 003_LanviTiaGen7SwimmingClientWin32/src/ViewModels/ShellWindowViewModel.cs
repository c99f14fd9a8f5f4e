/*
 * Drives the main swimming-timer client window. It turns race, diagnostics, license, settings and
 * course events from the Prism event aggregator into bindable status text, state flags and
 * commands. Race state moves through IsReset, IsRunning, IsFinished and an armed IsPreReset step;
 * a reset request goes to the server, and the local flags change only when RaceResetEvent comes
 * back. The running clock lives in _currentRunningTime: Start seeds it, server updates correct it
 * and TimerTick advances it, all under one lock. It also shows the scoreboard output protocols for
 * each backplane and license, keeps side windows single-instance, prints reports, shows the
 * what's-new dialog and checks for updates through NetSparkle.
 */
using MahApps.Metro.Controls;
using NetSparkleUpdater;
using NetSparkleUpdater.Downloaders;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.WPF;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.ClientWin32.ClientCommands;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.Views;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.ViewModels;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfReporting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Unity;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.WpfCommon.Services.ClientOptions;
using LanviTia.WpfHelpers.Converters;
using MoreLinq;


namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels
{
    public class ShellWindowViewModel : ShellWindowViewModelBase
    {
        private readonly IContainerProvider _containerProvider;
        private readonly ClientOptions _options;
        private readonly ITimerClientManager _timerClientManager;
        private bool _allowAlternateProtocols;
        private string _blackDiamondPools;
        private string _blackDiamondProtocol;
        private string _blueSquarePools;
        private string _blueSquareProtocol;
        private string _courseConfigDescription;
        private TimeSpan _currentRunningTime;
        private DelegateCommand _enableAdminCommand;
        private string _farEndSplits;
        private TimingEventEnd _finishEnd;
        private string _greenCirclePools;
        private string _greenCircleProtocol;
        private string _hideWhatsNewSetting;
        private string _wifiIp;
        private string _ethernetIp;
        private bool _isDiagnosticsRunning;
        private bool _isFinished;
        private bool _isPreReset;
        private bool _isReset;
        private DateTime? _lastTimeStamp;
        private DelegateCommand _manualStartCommand;
        private int _poolLength;
        private PoolUnit _poolUnit;
        private DelegateCommand<MouseButtonEventArgs> _preResetCommand;
        private RaceLogView _raceLogView;
        private RaceOptions _raceOptions;
        private DelegateCommand<MouseButtonEventArgs> _resetCommand;
        private string _resetText;
        private ResolveUnexpectedStartViewModel _resolveUnexpectedStartViewModel;
        private string _runningTime;
        private ScoreboardDataRequestView _scoreboardDataRequestView;
        private string _selectedCourse;
        private DelegateCommand _showKeyboardShortcutsCommand;
        private bool _showPoolsForScbdOutputs;
        private DelegateCommand _showScoreboardDataRequestWindowCommand;
        private bool _showScoreboardOutputStatus;
        private bool _showUpdateAvailableWindowButton;
        private DelegateCommand _showUpdateAvailableCommand;
        private TimingEventEnd _startEnd;
        private DateTime _startTime;
        private readonly object _runningTimeLockObject;
        private SparkleUpdater _sparkle;
        private bool _testRace;
        private bool _whatsNewCallback;
        private string _wirelessPools;
        private string _wirelessProtocol;

        private static readonly string NotApplicable = "N/A";

        private static readonly EnumToString EnumToString = new EnumToString();

        private ILogger<ShellWindowViewModel> _logger;

        private IExecute _execute;

        /// <summary>
        /// Sets the title and the network text first. Every subscription below uses
        /// ThreadOption.UIThread, so the handlers can set bound properties directly without
        /// marshalling.
        /// </summary>
        [InjectionConstructor]
        public ShellWindowViewModel(ITimerClientManager timerClientManager,
            IDialogService dialogService, IEventAggregator eventAggregator, IContainerProvider containerProvider,
            CommandService commandService, ILogger<ShellWindowViewModel> logger, IOptions<ClientOptions> options)
            : base(timerClientManager, dialogService, eventAggregator, commandService, logger)
        {
            _wifiIp = NotApplicable;
            _ethernetIp = NotApplicable;
            _timerClientManager = timerClientManager;
            _containerProvider = containerProvider;
            _options = options.Value;

            // With HideVersionInTitle off, the title is the resource name followed by " v" and the
            // formatted version; with it on, only the name is used. The suffixes below are
            // appended in both cases.
            if (!_options.HideVersionInTitle) ApplicationTitle = $"{Resources.ApplicationTitle} v{SwimmingConstants.FormattedVersion}";
            else ApplicationTitle = $"{Resources.ApplicationTitle}";
            // A build number of 900 or more adds the pre-release suffix; for example, build 905
            // adds it and build 12 does not.
            if (_version.Build >= 900) ApplicationTitle += " - PRE-RELEASE (DO NOT DISTRIBUTE)";
            if (ClientSettings.Instance.IsDemo) ApplicationTitle += " - DEMO";

            // Runs once here, so the Wi-Fi and Ethernet text shows the adapters present when this
            // view model is built. It relies on both fields already holding N/A, because it
            // appends to them.
            GetIpAddresses();

            // Created before any running-time event can arrive, since Start, RunningTimeUpdated
            // and TimerTick all lock on it.
            _runningTimeLockObject = new object();
            RunningTime = Resources.ReadyForStart;
            FarEndSplits = Resources.Off;
            // Initial course text, kept until the first CurrentRaceChangedEvent lets
            // EventHeatChanged choose a course.
            SelectedCourse = EnumToString.GetString(AvailableCourse.NCSA, true);

            _eventAggregator.GetEvent<RaceStartedEvent>().Subscribe(Start, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RaceFinishedEvent>().Subscribe(Finish, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CurrentRaceChangedEvent>().Subscribe(EventHeatChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<UnexpectedStartEvent>().Subscribe(UnexpectedStart, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RunningTimeUpdatedEvent>().Subscribe(RunningTimeUpdated, ThreadOption.UIThread);
            _eventAggregator.GetEvent<DiagnosticsChangedRunningEvent>().Subscribe(DiagnosticsChangedRunning, ThreadOption.UIThread);
            // RequestResetEvent works together with the PreReset and Reset commands to form the
            // two-step reset described at OnRequestReset.
            _eventAggregator.GetEvent<RequestResetEvent>().Subscribe(OnRequestReset, ThreadOption.UIThread);
            _eventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(SettingsChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LicenseChangedEvent>().Subscribe(LicenseChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RaceResetEvent>().Subscribe(OnRaceReset, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CurrentRaceOptionsChangedEvent>().Subscribe(CurrentRaceOptionsChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowRaceLogEvent>().Subscribe(ShowRaceLog, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CourseConfigChangedEvent>().Subscribe(CourseConfigChanged, ThreadOption.UIThread);

            (_commandService as CommandService)?.ShowReportCommand.RegisterCommand(new DelegateCommand<ReportViewerDataEx>(ShowReport));
            (_commandService as CommandService)?.ShowReportFromAutoCommand.RegisterCommand(new DelegateCommand<ReportViewerData>(ShowReportFromAuto));
            (_commandService as CommandService)?.ShowWhatsNewCommand.RegisterCommand(new DelegateCommand(() =>
            {
                // Passing true lets the dialog offer its hide option when a stored answer exists;
                // see ShowWhatsNew.
                ShowWhatsNew(true);
            }));
            // The window starts in the reset state, the same state that OnRaceReset sets.
            IsReset = true;

            if (ClientSettings.Instance.IsDemo)
            {
                // In demo mode the battery is shown as full and on external power.
                IsOnExternalPower = true;
                BatteryPercent = 100;
            }

            // Not awaited, so the constructor goes on while the settings are fetched; the method
            // returns at once if no timer connection is up yet. _allowAlternateProtocols is still
            // false here, so the unlicensed layout applies until LicenseChanged runs.
            ProcessScoreboardProtocols();
        }

        public string BlackDiamondPools
        {
            get => _blackDiamondPools;
            set => SetProperty(ref _blackDiamondPools, value);
        }

        public string BlackDiamondProtocol
        {
            get => _blackDiamondProtocol;
            set => SetProperty(ref _blackDiamondProtocol, value);
        }

        public string BlueSquarePools
        {
            get => _blueSquarePools;
            set => SetProperty(ref _blueSquarePools, value);
        }

        public string BlueSquareProtocol
        {
            get => _blueSquareProtocol;
            set => SetProperty(ref _blueSquareProtocol, value);
        }

        public string CourseConfigDescription
        {
            get => _courseConfigDescription;
            set => SetProperty(ref _courseConfigDescription, value);
        }

        /// <summary>
        /// Created on first access and then cached, like the other commands in this class.
        /// </summary>
        public DelegateCommand EnableAdminCommand => _enableAdminCommand ?? (_enableAdminCommand = new DelegateCommand(EnableAdmin));

        public string FarEndSplits
        {
            get => _farEndSplits;
            set => SetProperty(ref _farEndSplits, value);
        }

        public TimingEventEnd FinishEnd
        {
            get => _finishEnd;
            set => SetProperty(ref _finishEnd, value);
        }

        public string GreenCirclePools
        {
            get => _greenCirclePools;
            set => SetProperty(ref _greenCirclePools, value);
        }

        public string GreenCircleProtocol
        {
            get => _greenCircleProtocol;
            set => SetProperty(ref _greenCircleProtocol, value);
        }

        public string WifiIp
        {
            get => _wifiIp;
            set => SetProperty(ref _wifiIp, value);
        }

        public string EthernetIp
        {
            get => _ethernetIp;
            set => SetProperty(ref _ethernetIp, value);
        }

        public bool IsDiagnosticsRunning
        {
            get => _isDiagnosticsRunning;
            set => SetProperty(ref _isDiagnosticsRunning, value);
        }

        public bool IsFinished
        {
            get => _isFinished;
            set => SetProperty(ref _isFinished, value);
        }

        public bool IsPreReset
        {
            get => _isPreReset;
            set => SetProperty(ref _isPreReset, value);
        }

        public bool IsReset
        {
            get => _isReset;
            set => SetProperty(ref _isReset, value);
        }

        /// <summary>
        /// ObservesProperty re-runs CanManualStart whenever IsRunning or IsDiagnosticsRunning
        /// changes, so the button disables itself during a race or diagnostics with no explicit
        /// RaiseCanExecuteChanged call.
        /// </summary>
        public DelegateCommand ManualStartCommand => _manualStartCommand ?? (_manualStartCommand = new DelegateCommand(ManualStart, CanManualStart).ObservesProperty(() => IsRunning).ObservesProperty(() => IsDiagnosticsRunning));

        public int PoolLength
        {
            get => _poolLength;
            set => SetProperty(ref _poolLength, value);
        }

        public PoolUnit PoolUnit
        {
            get => _poolUnit;
            set => SetProperty(ref _poolUnit, value);
        }

        /// <summary>
        /// The mouse event args are passed in, but PreReset does not read them.
        /// </summary>
        public DelegateCommand<MouseButtonEventArgs> PreResetCommand => _preResetCommand ?? (_preResetCommand = new DelegateCommand<MouseButtonEventArgs>(PreReset));

        public RaceOptions RaceOptions
        {
            get => _raceOptions;
            set => SetProperty(ref _raceOptions, value);
        }

        public DelegateCommand<MouseButtonEventArgs> ResetCommand => _resetCommand ?? (_resetCommand = new DelegateCommand<MouseButtonEventArgs>(Reset));

        public string ResetText
        {
            get => _resetText;
            set => SetProperty(ref _resetText, value);
        }

        public string RunningTime
        {
            get => _runningTime;
            set => SetProperty(ref _runningTime, value);
        }

        public string SelectedCourse
        {
            get => _selectedCourse;
            set => SetProperty(ref _selectedCourse, value);
        }

        public DelegateCommand ShowKeyboardShortcutsCommand => _showKeyboardShortcutsCommand ?? (_showKeyboardShortcutsCommand = new DelegateCommand(ShowKeyboardShortcuts));

        public bool ShowPoolsForScbdOutputs
        {
            get => _showPoolsForScbdOutputs;
            set => SetProperty(ref _showPoolsForScbdOutputs, value);
        }

        public DelegateCommand ShowScoreboardDataRequestWindowCommand => _showScoreboardDataRequestWindowCommand ?? (_showScoreboardDataRequestWindowCommand = new DelegateCommand(ShowScoreboardDataRequestWindow));

        public bool ShowScoreboardOutputStatus
        {
            get => _showScoreboardOutputStatus;
            set => SetProperty(ref _showScoreboardOutputStatus, value);
        }

        public bool ShowUpdateAvailableWindowButton
        {
            get => _showUpdateAvailableWindowButton;
            set => SetProperty(ref _showUpdateAvailableWindowButton, value);
        }

        public DelegateCommand ShowUpdateAvailableCommand => _showUpdateAvailableCommand ?? (_showUpdateAvailableCommand = new DelegateCommand(ShowUpdateAvailable));

        /// <summary>Runs the application's "what's new" command, which this view model registers.</summary>
        public CompositeCommand ShowWhatsNewCommand => (_commandService as CommandService)?.ShowWhatsNewCommand;

        public TimingEventEnd StartEnd
        {
            get => _startEnd;
            set => SetProperty(ref _startEnd, value);
        }

        public bool TestRace
        {
            get => _testRace;
            set => SetProperty(ref _testRace, value);
        }

        /// <summary>
        /// Looked up on every access, so it always follows whichever connection the manager
        /// currently holds.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        public string WirelessPools
        {
            get => _wirelessPools;
            set => SetProperty(ref _wirelessPools, value);
        }

        public string WirelessProtocol
        {
            get => _wirelessProtocol;
            set => SetProperty(ref _wirelessProtocol, value);
        }

        /// <summary>
        /// Manual start is allowed only when neither a race nor diagnostics is running.
        /// </summary>
        private bool CanManualStart()
        {
            return !IsRunning && !IsDiagnosticsRunning;
        }

        private void CourseConfigChanged(CourseConfigInfo courseConfig)
        {
            CourseConfigDescription = courseConfig.CourseDescription;
        }

        /// <summary>
        /// Shows On when the new options contain RequestSplits and Off otherwise. The RaceOptions
        /// property itself is updated only by EventHeatChanged, not here.
        /// </summary>
        private void CurrentRaceOptionsChanged(CurrentRaceOptionsChangedEventInfo info)
        {
            FarEndSplits = info.RaceOptions.HasFlag(RaceOptions.RequestSplits) ? Resources.On : Resources.Off;
        }


        /// <summary>
        /// Diagnostics and races share the running-time text, so ending diagnostics puts back the
        /// ready text.
        /// </summary>
        private void DiagnosticsChangedRunning(bool isRunning)
        {
            IsDiagnosticsRunning = isRunning;
            RunningTime = isRunning ? Resources.DiagnosticsRunning : Resources.ReadyForStart;
        }

        private async void EnableAdmin()
        {
            // Only the second value of the returned pair is used, as the entered password.
            var (_, password) = await _dialogService.ShowLoginDialogAsync("Enter Admin Password", true, true, null);

            // The password is the one an administrator set in the client settings; without one, admin mode stays off.
            var adminPassword = ClientSettings.Instance.AdminPassword;
            if (!string.IsNullOrEmpty(adminPassword) && password == adminPassword)
            {
                // Listeners switch admin mode on; this class only ever publishes true.
                _eventAggregator.GetEvent<EnableAdminEvent>().Publish(true);
            }
        }

        /// <summary>
        /// Copies the new heat's settings into the bound properties and derives the course text,
        /// the reset button text and the splits text from them.
        /// </summary>
        private void EventHeatChanged(SwimHeat heat)
        {
            StartEnd = heat.StartEnd;
            FinishEnd = heat.FinishEnd;
            RaceOptions = heat.RaceOptions;
            PoolUnit = heat.PoolUnit;
            PoolLength = heat.PoolLength;

            // Event number 0 marks a test race, which gets the reset-only button text instead of
            // save-and-reset. A heat with no SwimEvent is treated as a normal race.
            if (heat.SwimEvent != null && heat.SwimEvent.EventNumber == 0)
            {
                TestRace = true;
                ResetText = Resources.ResetOnly;
            }
            else
            {
                TestRace = false;
                ResetText = Resources.SaveAndReset;
            }

            // Pool length is checked first. For example, a 50 in any unit gives FINA, a 25 in
            // yards gives USAS, and a 25 in meters gives NCSA.
            if (heat.PoolLength == 50)
            {
                SelectedCourse = EnumToString.GetString(AvailableCourse.FINA, true);
            }
            else if (heat.PoolUnit == PoolUnit.Yards)
            {
                SelectedCourse = EnumToString.GetString(AvailableCourse.USAS, true);
            }
            else
            {
                SelectedCourse = EnumToString.GetString(AvailableCourse.NCSA, true);
            }

            // Reads the RaceOptions property set a few lines above, so the splits text matches the
            // new heat.
            FarEndSplits = RaceOptions.HasFlag(RaceOptions.RequestSplits) ? Resources.On : Resources.Off;
        }

        /// <summary>
        /// Sets the state flags from the finish notice. A finished race stops the clock and shows
        /// FINISHED; otherwise the window returns to the running state.
        /// </summary>
        private void Finish(RaceFinishedEventInfo info)
        {
            if (info.IsFinished)
            {
                IsRunning = false;
                IsFinished = true;
                RunningTime = "FINISHED";
                IsPreReset = false;
                IsReset = false;
            }
            else
            {
                // RunningTime is not set here; the next TimerTick writes the clock text again
                // because IsRunning is true.
                IsRunning = true;
                IsFinished = false;
                IsPreReset = false;
                IsReset = false;
            }
        }

        /// <summary>
        /// Fills WifiIp and EthernetIp with the IPv4 addresses of active adapters and leaves N/A
        /// where none match.
        /// </summary>
        private void GetIpAddresses()
        {
            foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only adapters that are up and are not loopback are counted.
                if (netInterface.OperationalStatus == OperationalStatus.Up && netInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    foreach (var unicastIpAddressInformation in netInterface.GetIPProperties().UnicastAddresses)
                    {
                        // IPv4 only; IPv6 addresses on the same adapter are skipped.
                        if (unicastIpAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // Adapters are sorted by name: a name containing "wi-fi" or
                            // "ethernet", in any case, selects the field, and adapters with other
                            // names are ignored. Several addresses are joined with commas, so two
                            // Ethernet addresses A and B give "A, B".
                            if (netInterface.Name.Contains("wi-fi", StringComparison.OrdinalIgnoreCase))
                            {
                                if (WifiIp.Equals(NotApplicable)) WifiIp = unicastIpAddressInformation.Address.ToString();
                                else WifiIp += $", {unicastIpAddressInformation.Address}";
                            }
                            else if (netInterface.Name.Contains("ethernet", StringComparison.OrdinalIgnoreCase))
                            {
                                if (EthernetIp.Equals(NotApplicable)) EthernetIp = unicastIpAddressInformation.Address.ToString();
                                else EthernetIp += $", {unicastIpAddressInformation.Address}";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// async void because it serves as an event handler. It recomputes the scoreboard-output
        /// license flag and then rebuilds the protocol layout.
        /// </summary>
        private async void LicenseChanged()
        {
            var serviceTimerClient = TimerClient as ISwimmingTimerClient;
            ILicensingService iLicensingService = null;
            // The license is queried only over a live connection with a registered licensing
            // service; otherwise the service stays null and alternate protocols end up disabled.
            if ((serviceTimerClient?.IsConnected ?? false) && _containerProvider.IsRegistered<ILicensingService>())
            {
                iLicensingService = _containerProvider.Resolve<ILicensingService>();
            }

            var license = iLicensingService == null ? null : await iLicensingService.GetLicense();
            // Keeps only the names of features whose expiration lies in the future, so expired
            // features are dropped.
            var licenses = license?.FeatureCollection?.Where(lf => lf.Expiration > DateTimeOffset.Now)?.Select(lf => lf.Name)
                .ToList();

            // Any live feature name that starts with SCBD_OUTPUT, in any case, enables the
            // licensed layout. A missing license or feature list gives false.
            _allowAlternateProtocols = licenses?.Any(s => s.StartsWith("SCBD_OUTPUT", StringComparison.OrdinalIgnoreCase)) ?? false;
            ProcessScoreboardProtocols();
        }

        /// <summary>
        /// Only publishes the request; whatever handles ManualStartEvent starts the race.
        /// </summary>
        private void ManualStart()
        {
            _eventAggregator.GetEvent<ManualStartEvent>().Publish(true);
        }

        /// <summary>
        /// Brings every state flag back to its initial values once the reset is confirmed, which
        /// also clears an armed IsPreReset.
        /// </summary>
        private void OnRaceReset(RaceResetEventInfo info)
        {
            IsRunning = false;
            IsFinished = false;
            RunningTime = Resources.ReadyForStart;
            IsPreReset = false;
            IsReset = true;
        }

        /// <summary>
        /// Two-step reset driven by RequestResetEvent. The first request arms IsPreReset, but only
        /// during or after a race; a second request while armed sends the reset. For example, after
        /// a finish, one request shows the confirm state and a second calls ProcessReset. With
        /// nothing running or finished, requests do nothing.
        /// </summary>
        private void OnRequestReset()
        {
            if (IsPreReset)
            {
                ProcessReset();
            }
            else
            {
                if (IsRunning || IsFinished)
                {
                    IsPreReset = true;
                }
            }
        }

        /// <summary>
        /// Unlike OnRequestReset, a second click while armed disarms instead of resetting; the
        /// actual reset needs ResetCommand.
        /// </summary>
        private void PreReset(MouseButtonEventArgs args)
        {
            if (IsPreReset)
            {
                IsPreReset = false;
            }
            else
            {
                if (IsRunning || IsFinished)
                {
                    IsPreReset = true;
                }
            }
        }

        /// <summary>
        /// Escape only disarms a pending reset and never performs one.
        /// </summary>
        protected override void ProcessEscapeKey()
        {
            if (IsPreReset) IsPreReset = false;
        }

        /// <summary>
        /// Only asks the server to reset the current course. IsPreReset and the other flags change
        /// later, when RaceResetEvent arrives and OnRaceReset runs.
        /// </summary>
        private void ProcessReset()
        {
            _eventAggregator.GetEvent<SendRaceResetToServerEvent>().Publish(new RaceResetEventInfo(ClientConstants.CurrentCourseId, false, 0));
        }

        /// <summary>
        /// Fills the four scoreboard-output rows (GreenCircle, BlueSquare, BlackDiamond, Wireless)
        /// with pool and protocol text. The values depend on whether the SCBD license flag is set
        /// and on the server's backplane type.
        /// </summary>
        private async Task ProcessScoreboardProtocols()
        {
            var timerClient = ContainerLocator.Current.Resolve<ITimerClientManager>().GetCurrentConnection<ITimerClient>();
            // Without a live connection it returns before changing any property, so the earlier
            // values stay on screen.
            if (!timerClient.IsConnected) return;
            // Reads the scoreboard mapping settings once, before branching; the configured pools
            // and protocols below come from them.
            var settings = await timerClient.GetSwimmingSettingsAsync("ScoreboardMappings");
            // Turns the stored protocol enum values into their display text.
            var converter = new EnumDisplayer(typeof(ScoreboardOutputProtocol));
            // Hidden by default; only the licensed branch and the unlicensed BlueSquare case show
            // it again.
            ShowScoreboardOutputStatus = false;
            if (_allowAlternateProtocols) // Has SCBD license feature
            {
                ShowScoreboardOutputStatus = true;
                // Licensed on GreenCircle: each output gets pool 1, except Wireless, which uses
                // its configured pool. GreenCircle and Wireless use the standard protocol, and
                // BlueSquare and BlackDiamond use their configured protocols.
                if (TimerClient.ServerInfo.BackplaneType == BackplaneType.GreenCircle)
                {
                    ShowPoolsForScbdOutputs = false;
                    GreenCirclePools = "1";
                    GreenCircleProtocol = Resources.ProtocolGen7Standard;
                    BlueSquarePools = "1";
                    BlueSquareProtocol = converter.Convert(settings.BlueSquareOutputProtocol, null, null, null).ToString();
                    BlackDiamondPools = "1";
                    BlackDiamondProtocol = converter.Convert(settings.BlackDiamondOutputProtocol, null, null, null).ToString();
                    WirelessPools = settings.WirelessPrimaryPool.ToString();
                    WirelessProtocol = Resources.ProtocolGen7Standard;
                }
                else if (TimerClient.ServerInfo.BackplaneType == BackplaneType.BlueSquare)
                {
                    // Licensed on BlueSquare: the pool column is shown, GreenCircle covers all
                    // pools, and the other outputs use their configured primary pools, with
                    // configured protocols for BlueSquare and BlackDiamond.
                    ShowPoolsForScbdOutputs = true;
                    GreenCirclePools = "All";
                    GreenCircleProtocol = Resources.ProtocolGen7Standard;
                    BlueSquarePools = settings.BlueSquarePrimaryPool.ToString();
                    BlueSquareProtocol = converter.Convert(settings.BlueSquareOutputProtocol, null, null, null).ToString();
                    BlackDiamondPools = settings.BlackDiamondPrimaryPool.ToString();
                    BlackDiamondProtocol = converter.Convert(settings.BlackDiamondOutputProtocol, null, null, null).ToString();
                    WirelessPools = settings.WirelessPrimaryPool.ToString();
                    WirelessProtocol = Resources.ProtocolGen7Standard;
                }
            }
            else
            {
                // Unlicensed on GreenCircle: a fixed single-pool layout, with the legacy protocol
                // on GreenCircle; the output status stays hidden.
                if (TimerClient?.ServerInfo.BackplaneType == BackplaneType.GreenCircle)
                {
                    ShowPoolsForScbdOutputs = false;
                    GreenCirclePools = "1";
                    GreenCircleProtocol = Resources.ProtocolCtsLegacy;
                    BlueSquarePools = "1";
                    BlueSquareProtocol = Resources.ProtocolGen7Standard;
                    BlackDiamondPools = "1";
                    BlackDiamondProtocol = Resources.ProtocolGen7Standard;
                    WirelessPools = "1";
                    WirelessProtocol = Resources.ProtocolGen7Standard;
                }
                else if (TimerClient?.ServerInfo.BackplaneType == BackplaneType.BlueSquare)
                {
                    // Unlicensed on BlueSquare: the status is shown with pools from settings, but
                    // every protocol is fixed to standard whatever is configured. Any other
                    // backplane type sets no pool or protocol text.
                    ShowScoreboardOutputStatus = true;
                    ShowPoolsForScbdOutputs = true;
                    GreenCirclePools = "All";
                    GreenCircleProtocol = Resources.ProtocolGen7Standard;
                    BlueSquarePools = settings.BlueSquarePrimaryPool.ToString();
                    BlueSquareProtocol = Resources.ProtocolGen7Standard;
                    BlackDiamondPools = settings.BlackDiamondPrimaryPool.ToString();
                    BlackDiamondProtocol = Resources.ProtocolGen7Standard;
                    WirelessPools = settings.WirelessPrimaryPool.ToString();
                    WirelessProtocol = Resources.ProtocolGen7Standard;
                }
            }
        }

        /// <summary>
        /// Acts only when armed; otherwise a click does nothing, so one stray click cannot reset a
        /// race.
        /// </summary>
        private void Reset(MouseButtonEventArgs args)
        {
            if (IsPreReset)
            {
                ProcessReset();
            }
        }

        /// <summary>
        /// A server update replaces the local clock, adding 200 ms, and TimerTick then adds the
        /// time since the last tick. For example, with a tick at T and 12.0 s received at T+0.05,
        /// the clock becomes 12.2 s, and the tick at T+0.1 shows 12.3.
        /// </summary>
        private void RunningTimeUpdated(RunningTimeUpdatedEventInfo info)
        {
            lock (_runningTimeLockObject)
            {
                _currentRunningTime = info.RunningTime.Add(TimeSpan.FromMilliseconds(200));
            }
        }

        /// <summary>
        /// The setting name is ignored; every settings change re-reads the scoreboard layout.
        /// </summary>
        private async void SettingsChanged(string settingName)
        {
            await ProcessScoreboardProtocols();
        }

        private async void ShowKeyboardShortcuts()
        {
            var keyboardShortcutsViewModel = new KeyboardShortcutsViewModel();
            await _dialogService.ShowDialogFromViewModelAsync(keyboardShortcutsViewModel, false);
        }

        /// <summary>
        /// Keeps at most one race log window, owned by the main window. A repeat request reuses
        /// that window instead of opening another.
        /// </summary>
        private void ShowRaceLog(RaceLogViewModel raceLog)
        {
            if (_raceLogView == null)
            {
                _raceLogView = new RaceLogView
                {
                    DataContext = raceLog,
                    Owner = _containerProvider.Resolve<MetroWindow>("MainMetroWindow")
                };
                // Clearing the reference on close makes the next request build a new window rather
                // than reuse a closed one.
                _raceLogView.Closed += (sender, args) => { _raceLogView = null; };
                _raceLogView.Show();
            }
            else
            {
                // On reuse, the window takes the new log as its data and comes to the front.
                _raceLogView.DataContext = raceLog;
                _raceLogView.Activate();
            }
        }

        /// <summary>
        /// Printing all races, printing a whole event, or the print-preview setting opens a preview
        /// dialog; any other report prints directly, without automatic-print error dialogs.
        /// </summary>
        private void ShowReport(ReportViewerDataEx reportData)
        {
            if (reportData.PrintAllRaces || reportData.PrintEntireEvent || ClientSettings.Instance.ShowPrintPreview)
            {
                // The preview is 80% of the shell height, truncated by the int cast; for example,
                // 900 gives 720.
                var reportViewModel = new ShowReportViewModel(_dialogService)
                {
                    Height = (int)(Height * 0.8),
                    ReportViewerData = reportData,
                    Title = reportData.ReportName
                };

                // Not awaited, so the method returns while the dialog is still open.
                _dialogService.ShowDialogFromViewModelAsync(reportViewModel, true);
                return;
            }

            ShowReportDirect(reportData, false);
        }

        /// <summary>
        /// Sends the report straight to a printer. fromAuto decides whether a failure is shown to
        /// the user as well as logged.
        /// </summary>
        private void ShowReportDirect(ReportViewerData reportData, bool fromAuto)
        {
            // Get the printer
            string printerName = null;
            // The literal setting "default" leaves printerName null; any other value is passed as
            // the printer name.
            if (ClientSettings.Instance.SelectedPrinter != "default")
            {
                printerName = ClientSettings.Instance.SelectedPrinter;
            }
            try
            {
                // Printing runs on a worker task; errors there are logged and, for automatic
                // prints, shown. The outer catch covers only a failure to schedule the work, and
                // likewise only shows an error for automatic prints.
                Execute.OnUIThreadAsync(async () =>
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            ReportExporter.PrintDirectly(reportData, printerName, 1);
                        }
                        catch (Exception e)
                        {
                            Logger.LogWarning(e, "Could not print the report");
                            if (fromAuto)
                            {
                                Execute.OnUIThread(() => _dialogService.ShowErrorAsync(Resources.ErrorPrinting));
                            }
                        }
                    });
                });
            }
            catch
            {
                if (fromAuto)
                {
                    _dialogService.ShowErrorAsync(Resources.ErrorPrinting);
                }
            }
        }

        /// <summary>
        /// The automatic path, and the only one that passes fromAuto as true and so shows printing
        /// errors.
        /// </summary>
        private void ShowReportFromAuto(ReportViewerData reportData)
        {
            ShowReportDirect(reportData, true);
        }

        private void ShowScoreboardDataRequestWindow()
        {
            // As for the race log, one window is kept: a repeat request brings it to the front, and
            // closing it clears the reference so the next request creates a new one.
            if (_scoreboardDataRequestView == null)
            {
                // The view model comes from the container, and the view is placed inside a new
                // MetroWindow owned by the main window.
                var vm = _containerProvider.Resolve<ScoreboardDataRequestViewModel>();
                _scoreboardDataRequestView = new ScoreboardDataRequestView(vm);
                var window = new MetroWindow
                {
                    Title = vm.Title,
                    Content = _scoreboardDataRequestView,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Owner = _containerProvider.Resolve<MetroWindow>("MainMetroWindow")
                };
                window.Closed += (sender, args) => { _scoreboardDataRequestView = null; };
                window.Show();
            }
            else
            {
                // Finds the window that hosts the existing view and brings it forward.
                Window.GetWindow(_scoreboardDataRequestView)?.Activate();
            }
        }

        /// <summary>
        /// Runs a user-requested check with progress UI, without awaiting it; see
        /// CheckForUpdatesAsync.
        /// </summary>
        private void ShowUpdateAvailable()
        {
            CheckForUpdatesAsync(false);
        }

        /// <inheritdoc />
        protected override bool IsWhatsNewHidden => ClientAskedQuestions.Instance.GetSetting<bool?>(HideWhatsNewKey) == true;

        /// <summary>
        /// Builds the per-release key for the hide answer. A patch above 900 bumps the major
        /// version and lowers the minor; a patch from 801 to 900 raises the minor; the last part is
        /// always 0. For example, 3.4.905 gives HideWhatsNew_4_3_0, 3.4.850 gives
        /// HideWhatsNew_3_5_0, and 3.4.12 gives HideWhatsNew_3_4_0.
        /// </summary>
        private static string HideWhatsNewKey =>
            $"HideWhatsNew_{(SwimmingConstants.Version.PatchVersion > 900 ? SwimmingConstants.Version.MajorVersion + 1 : SwimmingConstants.Version.MajorVersion)}_{(SwimmingConstants.Version.PatchVersion > 900 ? SwimmingConstants.Version.MinorVersion - 1 : SwimmingConstants.Version.PatchVersion > 800 ? SwimmingConstants.Version.MinorVersion + 1 : SwimmingConstants.Version.MinorVersion)}_{0}";

        /// <summary>
        /// Opens the what's-new dialog at 80% of the shell height and ties the user's hide choice
        /// to the current release key.
        /// </summary>
        protected override void ShowWhatsNew(bool allowHide)
        {
            // Skips only when a client exists and is disconnected; with no client at all, the
            // dialog still shows.
            if (TimerClient?.IsConnected == false) return;
            // The key is kept in the field so that WhatsNewCallback saves under the same key that
            // was read here.
            _hideWhatsNewSetting = HideWhatsNewKey;
            var key = _hideWhatsNewSetting;
            var whatsNewViewModel = new WhatsNewViewModel
            {
                Height = (int)(Height * 0.8),
                Title = string.Format(Resources.WhatsNewInV, SwimmingConstants.FormattedVersion)
            };

            // A stored answer lets the dialog offer the hide option, when allowHide permits it,
            // pre-set to that answer. With no stored answer the option is not offered at all.
            var hide = ClientAskedQuestions.Instance.GetSetting<bool?>(key);
            if (hide.HasValue)
            {
                whatsNewViewModel.AllowHide = allowHide;
                whatsNewViewModel.HideForThisRelease = hide.Value;
            }
            else
            {
                whatsNewViewModel.AllowHide = false;
            }

            Logger.LogInformation("Calling ShowDialogFromViewModelAsync - ShowWhatsNew");
            // Returns without waiting; WhatsNewCallback receives the view model when the dialog
            // closes.
            _dialogService.ShowDialogFromViewModel(whatsNewViewModel, WhatsNewCallback, true);
        }

        /// <summary>
        /// Switches to the running state and restarts the local clock for the new race.
        /// </summary>
        private void Start(RaceStartedEventInfo info)
        {
            _startTime = info.RealStartTime;
            IsRunning = true;
            IsFinished = false;
            IsReset = false;
            lock (_runningTimeLockObject)
            {
                // The clock restarts at zero with a fresh timestamp, so the first TimerTick adds
                // only the time since this start.
                _currentRunningTime = TimeSpan.FromTicks(0);
                _lastTimeStamp = DateTime.Now;
            }
        }


        /// <summary>
        /// Advances the clock while a race runs and picks the shortest text format that fits; the
        /// Now clock is updated on every tick.
        /// </summary>
        protected override void TimerTick(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                TimeSpan runningTime;
                lock (_runningTimeLockObject)
                {
                    // Adds the wall-clock time since the last tick and moves the timestamp
                    // forward. With no timestamp yet, the added time is about zero.
                    runningTime = _currentRunningTime += DateTime.Now - (_lastTimeStamp ?? DateTime.Now);
                    _lastTimeStamp = DateTime.Now;
                }

                // For example, 75.34 s shows as 1:15.3, 3725.6 s as 1:02:05.6, and 8.2 s as 8.2;
                // days appear only after 24 hours.
                if (runningTime.TotalDays >= 1)
                {
                    RunningTime = runningTime.ToString("d\\:hh\\:mm\\:ss\\.f");
                }
                else if (runningTime.TotalHours >= 1)
                {
                    RunningTime = runningTime.ToString("h\\:mm\\:ss\\.f");
                }
                else if (runningTime.TotalMinutes >= 1)
                {
                    RunningTime = runningTime.ToString("m\\:ss\\.f");
                }
                else
                {
                    RunningTime = runningTime.ToString("s\\.f");
                }
            }

            // With HideVersionInTitle set, the displayed clock stays on one fixed moment instead
            // of the current time.
            Now = _options.HideVersionInTitle ? new DateTime(2020, 1, 1, 12, 0, 0) : DateTime.Now;
        }

        /// <summary>
        /// Collects unexpected starts into one dialog. The first start creates the view model and
        /// opens the dialog; later starts are added to its list while it is open. For example,
        /// three starts before the user answers give one dialog that lists three.
        /// </summary>
        private void UnexpectedStart(UnexpectedStartInfo unexpectedStart)
        {
            if (_resolveUnexpectedStartViewModel == null)
            {
                _resolveUnexpectedStartViewModel = new ResolveUnexpectedStartViewModel();
                Execute.OnUIThread(() =>
                {
                    _resolveUnexpectedStartViewModel.ResetStarts();
                    _resolveUnexpectedStartViewModel.StartsReceived.Add(unexpectedStart);
                    _dialogService.ShowDialogFromViewModel(_resolveUnexpectedStartViewModel, UnexpectedStartCallback, false);
                });
            }
            else
            {
                Execute.OnUIThread(() =>
                {
                    _resolveUnexpectedStartViewModel.StartsReceived.Add(unexpectedStart);
                });
            }
        }

        /// <summary>
        /// A confirmed choice resolves the selected start without a reset; in every case the view
        /// model is released.
        /// </summary>
        private void UnexpectedStartCallback(ResolveUnexpectedStartViewModel viewModel)
        {
            if (viewModel.Confirmed)
            {
                try
                {
                    // Runs only when the command service is the concrete CommandService.
                    if (_commandService is CommandService cs) cs.ResolveStartWithoutResetCommand.Execute(viewModel.SelectedUnexpectedStart);
                }
                finally
                {
                    // In finally, so the collected starts are cleared even if the command throws.
                    _resolveUnexpectedStartViewModel.ResetStarts();
                }
            }

            // Cleared in every case, so the next unexpected start opens a new dialog.
            _resolveUnexpectedStartViewModel = null;
        }

        /// <summary>
        /// On confirmation, CanShutdown is raised and shutdown is queued on the UI thread;
        /// afterwards the flag is set back to false in every case.
        /// </summary>
        private void ShutdownCallback(bool confirmed)
        {
            if (confirmed)
            {
                CanShutdown = true;
                _execute.OnUIThread(Application.Current.Shutdown);
            }

            CanShutdown = false;
        }

        /// <summary>
        /// Called by the updater when the application must close; CanShutdown is set before
        /// Shutdown is called.
        /// </summary>
        private void SparkleOnCloseApplication()
        {
            CanShutdown = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Replaces the updater and runs a check, either quietly or with progress UI.
        /// ShowUpdateAvailableWindowButton is set from the result.
        /// </summary>
        public async Task CheckForUpdatesAsync(bool silent)
        {
            // Disposing the previous updater first keeps only one update loop alive across
            // repeated checks.
            _sparkle?.Dispose();

            using Icon appIcon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName);
            // The appcast feed plus an Ed25519 checker; in OnlyVerifySoftwareDownloads mode,
            // signatures are checked on downloaded software rather than on the feed.
            _sparkle = new ZipSparkleUpdater("https://updates.example/hubfs/Downloads/UpdateStatus/Gen7Swimming/appcast.xml",
                new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads, "E7u2uFKTyTmxZTVGHvu6sDoavO+Lt0o5/Mn9j0XPgiU="))
            {
                UIFactory = new UIFactory(IconUtilities.ToImageSource(appIcon)) { HideSkipButton = true },
                AppCastDataDownloader = new WebRequestAppCastDataDownloader(),
                UpdateDownloader = new WebFileDownloader()
            };
            // Lets the updater close the app through the CanShutdown path when an install needs
            // it.
            _sparkle.CloseApplication += SparkleOnCloseApplication;
            _sparkle.UIFactory.HideSkipButton = true;
            // Starts the background check loop, with an initial check, on the new updater.
            _sparkle.StartLoop(true);
            if (silent)
            {
                // Check for updates in the background, only show a window if an update is found
                var updateInfo = await _sparkle.CheckForUpdatesQuietly(false).ConfigureAwait(true);
                // Silent path: the update window opens only when an update exists; otherwise the
                // toolbar button is hidden.
                if (updateInfo.Status == UpdateStatus.UpdateAvailable)
                {
                    _sparkle.ShowUpdateNeededUI(false);
                    ShowUpdateAvailableWindowButton = true;
                }
                else
                {
                    ShowUpdateAvailableWindowButton = false;
                }
            }
            else
            {
                // Show the progress UI while checking for updates
                UpdateInfo updateInfo = await _sparkle.CheckForUpdatesAtUserRequest(false);
                // User path: UserSkipped keeps the button so the update can be opened again,
                // CouldNotDetermine leaves the button unchanged, and an unlisted status throws.
                switch (updateInfo.Status)
                {
                    case UpdateStatus.CouldNotDetermine:
                        break;
                    case UpdateStatus.UpdateAvailable:
                        ShowUpdateAvailableWindowButton = true;
                        break;
                    case UpdateStatus.UpdateNotAvailable:
                        ShowUpdateAvailableWindowButton = false;
                        break;
                    case UpdateStatus.UserSkipped:
                        ShowUpdateAvailableWindowButton = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Saves the hide choice under the key captured when the dialog opened, and writes it to
        /// storage at once.
        /// </summary>
        private void WhatsNewCallback(WhatsNewViewModel viewModel)
        {
            ClientAskedQuestions.Instance.SetSetting(_hideWhatsNewSetting, viewModel.HideForThisRelease);
            ClientAskedQuestions.Instance.SaveSettings();
        }
    }
}
