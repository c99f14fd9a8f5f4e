/*
 * Backs the quick-options panel by copying timer and session settings into bindable properties and
 * turning user changes to those properties into CommandService commands. Event-aggregator events
 * for race start and reset and for session, settings and license changes are handled on the UI
 * thread and update the properties. OnPropertyChanged then forwards each change unless the
 * matching _execute flag is false, which keeps values read from the timer from being sent back.
 * The action commands other than the backstroke one close the panel by executing
 * ShowQuickOptionsCommand with false, then hand off to a CommandService command or the
 * meet-management client. The new-session-or-meet command is enabled only between a race reset and
 * the next race start.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using System;
using System.ComponentModel;
using System.Linq;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    public sealed class QuickOptionsViewModel: ModelBase
    {
        public CommandService CommandService { get; }
        private readonly ILogger<QuickOptionsViewModel> _logger;
        private readonly ITimerClientManager _timerClientManager;
        private DelegateCommand? _clearScoreboardNamesCommand;
        private DelegateCommand? _cycleMeetMgmtPortCommand;
        private EventHeatHomeGuestSwapState _eventHeatHomeGuestSwapState;
        private readonly IContainerProvider _containerProvider;
        private readonly IEventAggregator _eventAggregator;
        private bool _isBackstrokeStartReactionEnabled;
        private bool _isReset;
        private DelegateCommand? _loadScoreboardNamesCommand;
        private MainScreenExtras _mainScreenExtras;
        private DelegateCommand? _newSessionOrMeetCommand;
        private LaneMapping _onScreenLaneOrder;
        /// <summary>
        /// While one of these flags is false, a change to the matching property is applied locally
        /// but not sent through CommandService; for the backstroke flag, SetBackstrokeStartReaction
        /// returns early instead. Each flag is cleared only around an assignment made in code and
        /// is set again right after it.
        /// </summary>
        private bool _executeBackstrokeReactionChange = true;
        private bool _executeEventHeatHomeGuestSwapChange = true;
        private bool _executeOnScreenLaneOrderChange = true;
        private bool _executeMainScreenExtrasChange = true;
        private bool _executeScoreboardStateChange = true;
        private DelegateCommand? _replayLogCommand;
        private ScoreboardState _scoreboardState;
        private bool _showAthleteNames;
        public QuickOptionsViewModel(ITimerClientManager timerClientManager,IContainerProvider containerProvider, CommandService commandService, IEventAggregator eventAggregator, ILogger<QuickOptionsViewModel> logger)
        {
            CommandService = commandService;
            _timerClientManager = timerClientManager;
            _containerProvider = containerProvider;
            _eventAggregator = eventAggregator;
            _logger = logger;
           
            // Race start and reset drive IsReset, which gates NewSessionOrMeetCommand.
            _eventAggregator.GetEvent<RaceStartedEvent>()
                .Subscribe(RaceStarted, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RaceResetEvent>()
                .Subscribe(RaceReset, ThreadOption.UIThread);
            
            // These assignments run before OnPropertyChanged is attached at the end of the
            // constructor, so they set defaults without sending any command.
            ScoreboardState = ScoreboardState.Running;
            IsReset = true;
            
            _eventAggregator.GetEvent<CurrentRaceChangedEvent>()
                .Subscribe(CurrentRaceChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<SessionSettingsChangedEvent>()
                .Subscribe(SessionSettingsChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LicenseChangedEvent>()
                .Subscribe(LicenseChanged,ThreadOption.UIThread);
            _eventAggregator.GetEvent<SettingsChangedEvent>()
                .Subscribe(SettingsChanged, ThreadOption.UIThread);
               
            ShowAthleteNames = true;
            
            MainScreenExtras = MainScreenExtras.Default;  
            
            // Called once directly so the panel shows the current session's settings, if a session
            // is already registered, without waiting for a SessionSettingsChangedEvent.
            SessionSettingsChanged();
            
            PropertyChanged += OnPropertyChanged;
            
        }

        /// <summary>
        /// The changedSetting argument is not consulted, so every settings change refetches the
        /// swimming settings. MainScreenExtras is derived from MMAlphaUdpServiceMode: MM6 or MM7
        /// gives MeetMgmt, and any other mode gives Default. The flag around the assignment keeps
        /// this derived value from going back out through SetMainScreenExtrasCommand.
        /// </summary>
        private async void SettingsChanged(string changedSetting)
        {
            var settings = await TimerClient.GetSwimmingSettingsAsync();
            _executeMainScreenExtrasChange = false;
            MainScreenExtras = settings.MMAlphaUdpServiceMode switch
            {
                MMAlphaUdpServiceMode.MM6 => MainScreenExtras.MeetMgmt,
                MMAlphaUdpServiceMode.MM7 => MainScreenExtras.MeetMgmt,
                _ => MainScreenExtras.Default,
            };
            _executeMainScreenExtrasChange = true;
        }

        /// <summary>
        /// Unlike the other commands, this one is built anew on each read and has no CanExecute. It
        /// acts on the current IsBackstrokeStartReactionEnabled value.
        /// </summary>
        public DelegateCommand BackstrokeStartReactionChangeCommand => new(SetBackstrokeStartReaction);
        /// <summary>
        /// Created on first read with ??= so that bindings and RaiseCanExecuteChanged calls all use
        /// the same instance.
        /// </summary>
        public DelegateCommand ClearScoreboardNamesCommand => _clearScoreboardNamesCommand ??= new DelegateCommand(ClearScoreboardNames, CanClearScoreboardNames);

        public DelegateCommand CycleMeetMgmtPortCommand => _cycleMeetMgmtPortCommand ??= new DelegateCommand(CycleMeetMgmtPort);

        public EventHeatHomeGuestSwapState EventHeatHomeGuestSwapState
        {
            get => _eventHeatHomeGuestSwapState;
            set => SetProperty(ref _eventHeatHomeGuestSwapState, value);
        }

        public bool IsBackstrokeStartReactionEnabled
        {
            get => _isBackstrokeStartReactionEnabled;
            set => SetProperty(ref _isBackstrokeStartReactionEnabled, value);
        }

        public bool IsReset
        {
            get => _isReset;
            set => SetProperty(ref _isReset, value);
        }

        public DelegateCommand LoadScoreboardNamesCommand => _loadScoreboardNamesCommand ??= new DelegateCommand(LoadScoreboardNames, CanLoadScoreboardNames);

        public MainScreenExtras MainScreenExtras
        {
            get => _mainScreenExtras;
            set => SetProperty(ref _mainScreenExtras, value);
        }

        public DelegateCommand NewSessionOrMeetCommand => _newSessionOrMeetCommand ??= new DelegateCommand(NewSessionOrMeet, CanNewSessionOrMeet);

        public LaneMapping OnScreenLaneOrder
        {
            get => _onScreenLaneOrder;
            set => SetProperty(ref _onScreenLaneOrder, value);
        }
        public DelegateCommand ReplayLogCommand => _replayLogCommand ??= new DelegateCommand(ReplayLog);

        public ScoreboardState ScoreboardState
        {
            get => _scoreboardState;
            set => SetProperty(ref _scoreboardState, value);
        }

        public bool ShowAthleteNames
        {
            get => _showAthleteNames;
            set => SetProperty(ref _showAthleteNames, value);
        }

        /// <summary>
        /// Looked up on every access, so each call goes to whichever connection the manager holds
        /// at that moment.
        /// </summary>
        private ISwimmingTimerClient TimerClient =>
            _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        private bool CanClearScoreboardNames()
        {
            return true;
        }
        private bool CanLoadScoreboardNames()
        {
            return true;
        }
        /// <summary>
        /// True only while IsReset is true, that is, after a reset and before the next race start.
        /// RaceReset and RaceStarted raise CanExecuteChanged so the bound control queries this
        /// again.
        /// </summary>
        private bool CanNewSessionOrMeet()
        {
            return IsReset;
        }

        private void ClearScoreboardNames()
        {
            CommandService.ShowQuickOptionsCommand.Execute(false);
            CommandService.ClearScoreboardNamesCommand.Execute();
        }

        private void CurrentRaceChanged(SwimHeat heat)
        {

        }

        /// <summary>
        /// The first call initializes the resolved Mm6ServiceClient and points it at the current
        /// course and session; later calls only cycle its port. In both cases the timer is then
        /// asked to cycle its meet-management port, and the panel is closed.
        /// </summary>
        private void CycleMeetMgmtPort()
        {
            var client = _containerProvider.Resolve<Mm6ServiceClient>();
            if (!client.IsInitialized)
            {
                client.Initialize();
                client.SetCurrentSession(ClientConstants.CurrentCourseId,
                    _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id);
            }
            else
            {
                client.CyclePort();
            }
            TimerClient.CycleMmPortAsync();
            CommandService.ShowQuickOptionsCommand.Execute(false);
        }

        /// <summary>
        /// Runs only when an ILicensingService is registered, and returns quietly on a null license
        /// or a null feature collection. A feature with a null Expiration falls back to
        /// default(DateTimeOffset), which is earlier than now, so it is filtered out like an
        /// expired one.
        /// </summary>
        private async void LicenseChanged()
        {
            if (_containerProvider.IsRegistered<ILicensingService>())
            {
                var ls = _containerProvider.Resolve<ILicensingService>();
                if (ls == null)
                {
                    _logger.LogWarning("Licensing Service was null");
                    return;
                }
                var license = await ls.GetLicense();
                if (license == null) return;
                var licensedFeatures = license!.FeatureCollection;
                if (licensedFeatures == null) return;
                var validLicenses = licensedFeatures.Where(lf=>lf.Expiration.GetValueOrDefault()>DateTimeOffset.Now).Select(lf => lf.Name).ToList();
                
            }
        }
        private void LoadScoreboardNames()
        {
            CommandService.ShowQuickOptionsCommand.Execute(false);
            CommandService.LoadScbFilesCommand.Execute();
        }
        private void NewSessionOrMeet()
        {
            CommandService.ShowQuickOptionsCommand.Execute(false);
            CommandService.NewSessionOrMeetCommand.Execute(true);
        }
        /// <summary>
        /// Routes property changes to the matching CommandService command. ShowAthleteNames,
        /// IsReset and IsBackstrokeStartReactionEnabled are not forwarded here.
        /// </summary>
        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ScoreboardState):
                    if (_executeScoreboardStateChange) CommandService.ScoreboardChangeStateCommand.Execute(ScoreboardState);
                    break;
                case nameof(EventHeatHomeGuestSwapState):
                    if (_executeEventHeatHomeGuestSwapChange) CommandService.SetEventHeatHomeGuestSwapStateCommand.Execute(EventHeatHomeGuestSwapState);
                    break;
                case nameof(OnScreenLaneOrder):
                    if (_executeOnScreenLaneOrderChange) CommandService.SetOnScreenLaneOrderCommand.Execute(OnScreenLaneOrder);
                    break;
                case nameof(MainScreenExtras):
                    if (_executeMainScreenExtrasChange) CommandService.SetMainScreenExtrasCommand.Execute(MainScreenExtras);
                    break;
            }
        }

        private void RaceReset(RaceResetEventInfo info)
        {
            IsReset = true;
            NewSessionOrMeetCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A race start sets the scoreboard back to Running locally. The flag keeps this from
        /// issuing ScoreboardChangeStateCommand, because the change reflects a timer event rather
        /// than a user choice.
        /// </summary>
        private void RaceStarted(RaceStartedEventInfo info)
        {
            IsReset = false;
            _executeScoreboardStateChange = false;
            ScoreboardState = ScoreboardState.Running;
            _executeScoreboardStateChange = true;
            NewSessionOrMeetCommand.RaiseCanExecuteChanged();
        }
        private void ReplayLog()
        {
            CommandService.ShowQuickOptionsCommand.Execute(false);
            CommandService.RequestLogFilesCommand.Execute();
        }
        private void SessionSettingsChanged(SessionSettingsChangedEventInfo info)
        {
            SessionSettingsChanged();
        }

        /// <summary>
        /// Needs a Session registered under ClientConstants.CurrentSession, and uses its Id to
        /// fetch only the Settings part of the session from the timer.
        /// </summary>
        private async void SessionSettingsChanged()
        {
            if (_containerProvider.IsRegistered<Session>(ClientConstants.CurrentSession))
            {
                var session = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession);
                // Reads fresh settings from the timer using the cached session's Id, rather than
                // trusting the cached copy.
                var settings = (await TimerClient.GetSessionAsync(session.Id, nameof(Session.Settings))).Settings;
                _executeBackstrokeReactionChange = false;
                // The timer stores a disable flag, so it is inverted for this property.
                IsBackstrokeStartReactionEnabled = !settings.DisableStartReactionForBackstroke;
                _executeBackstrokeReactionChange = true;
                _executeEventHeatHomeGuestSwapChange = false;
                // The swap state depends on which module each of the two channels maps to. Module
                // 12 on the event/heat channel with 13 on the home/guest channel is Normal, the
                // reverse is Swapped, and any other pairing is Custom. If either channel has no
                // mapping, the state keeps its previous value.
                var channel14 = settings.ScoreboardMappings.FirstOrDefault(m => m.ChannelNumber == ScoreboardDefaults.EventHeatChannel);
                var channel15 = settings.ScoreboardMappings.FirstOrDefault(m => m.ChannelNumber == ScoreboardDefaults.HomeGuestChannel);
                if (channel14 != null && channel15 != null)
                {
                    if (channel14.MappedModule == 12 && channel15.MappedModule == 13) EventHeatHomeGuestSwapState = EventHeatHomeGuestSwapState.Normal;
                    else if (channel14.MappedModule == 13 && channel15.MappedModule == 12) EventHeatHomeGuestSwapState = EventHeatHomeGuestSwapState.Swapped;
                    else EventHeatHomeGuestSwapState = EventHeatHomeGuestSwapState.Custom;
                }
                _executeEventHeatHomeGuestSwapChange = true;
            }
            else
            {
                // In this branch the flags stay true. Once OnPropertyChanged is attached, a swap
                // state that changes here is therefore forwarded to
                // SetEventHeatHomeGuestSwapStateCommand.
                IsBackstrokeStartReactionEnabled = false;  // this is default, when not connected.
                EventHeatHomeGuestSwapState = EventHeatHomeGuestSwapState.Normal;  // this is default, when not connected
            }
        }

        /// <summary>
        /// Returns early while SessionSettingsChanged is assigning the property. Because the method
        /// is async void, exceptions from resolving the session or from the timer call are logged
        /// here instead of being passed to a caller.
        /// </summary>
        private async void SetBackstrokeStartReaction()
        {
            if (!_executeBackstrokeReactionChange) return;
            try
            {
                var info = new SetBackstrokeStartReactionInfo(
                    _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id,
                    IsBackstrokeStartReactionEnabled);
                await TimerClient.SetBackstrokeStartReactionAsync(info);
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex, "{0}|", nameof(SetBackstrokeStartReaction));
            }
        }

    }
}
