/*
 * Runs the settings screen. On entry it loads the swimming settings and the current session from
 * the timer connection and passes them to the shared load command. On exit it either saves or
 * reverts them, depending on the navigation parameters. A save first runs the shared save command
 * with a package, then reads back the events and swim meet that the package carries. It then
 * sends, in order: the event sequence in stages, the swim meet, the global settings and the
 * session settings. The _settings and _session fields carry the loaded data from OnNavigatedTo to
 * OnNavigatedFrom and the set-as-defaults command. Factory and user restores only load server
 * defaults into the shared commands and send nothing back.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LanviTia.Gen7.Swimming.ClientWin32.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using LanviTia.WpfHelpers;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpOverlay;

// ReSharper disable once CheckNamespace
namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
///<summary>
///  ModelBase for Settings dialog.
///</summary>

public class SettingsViewModel : ModelBase, INavigationAware, INavigationDepth
{
    #region Fields

    /// <summary>
    /// Shared composite commands (load, save, revert, restore) used to reach the handlers behind
    /// each settings tab; this class both invokes them and registers its own handlers on some of
    /// them.
    /// </summary>
    private readonly CommandService _commandService;
    private readonly IContainerProvider _containerProvider;
    private readonly IDialogService _dialogService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<SettingsViewModel> _logger;
    private readonly IRegionManager _regionManager;
    private readonly ITimerClientManager _timerClientManager;
    /// <summary>
    /// The last active help context from a view whose name contains "Settings", with its view name
    /// below. They are replayed on the next entry so the help overlay returns to the settings
    /// page's help.
    /// </summary>
    private HelpDictionary _lastHelpContext;
    private string _lastHelpViewName;
    /// <summary>
    /// The key bindings are created once, and these exact instances are published for registration
    /// on entry and for unregistration on exit, so both events always carry the same objects.
    /// </summary>
    private InputBinding _manualStartBinding;
    private DelegateCommand _manualStartCommand;
    private DelegateCommand _requestResetCommand;
    private InputBinding _resetBinding;
    /// <summary>
    /// Session loaded with its settings, scoreboard mappings and per-course lane mappings. It stays
    /// null until the first LoadSettingsFromServer succeeds, and while it is null OnNavigatedFrom
    /// neither saves nor reverts.
    /// </summary>
    private Session _session;
    /// <summary>
    /// Global settings from the server, paired with _session. A later load replaces both, and the
    /// same instance goes into every save package.
    /// </summary>
    private SwimmingSettings _settings;


    #endregion Fields

    #region Constructors


    /// <summary>
    /// All dependencies arrive by injection. The constructor also wires the help subscription, the
    /// three default-handling commands and the two key bindings, so these exist before the first
    /// navigation.
    /// </summary>
    public SettingsViewModel(CommandService commandService, IContainerProvider containerProvider,
                             ITimerClientManager timerClientManager, IEventAggregator eventAggregator,
                             ILogger<SettingsViewModel> logger,
                             IRegionManager regionManager, IDialogService dialogService)
    {
        _commandService = commandService;
        _containerProvider = containerProvider;
        _timerClientManager = timerClientManager;
        _eventAggregator = eventAggregator;
        _logger = logger;
        _regionManager = regionManager;
        _dialogService = dialogService;

        // The subscription uses ThreadOption.UIThread, so the help fields are written on the
        // dispatcher thread.
        _eventAggregator.GetEvent<HelpContextChangedEvent>().Subscribe(HelpContextChanged, ThreadOption.UIThread);

        // Registering on the shared commands means that invoking RestoreFactoryDefaultsCommand,
        // RestoreUserDefaultsCommand or SetCurrentSettingsAsDefaultsCommand wherever they are
        // bound reaches these handlers.
        _commandService.RestoreFactoryDefaultsCommand.RegisterCommand(new DelegateCommand(RestoreFactoryDefaults));
        _commandService.RestoreUserDefaultsCommand.RegisterCommand(new DelegateCommand(RestoreUserDefaults));

        _commandService.SetCurrentSettingsAsDefaultsCommand.RegisterCommand(
            new DelegateCommand(SetCurrentSettingsAsDefaults));

        // Reading ManualStartCommand and RequestResetCommand here forces their lazy creation
        // during construction, so each binding holds the single command instance that the
        // properties return afterwards.
        _manualStartBinding = new KeyBinding(ManualStartCommand, KeyGestures.ManualStartGesture);
        _resetBinding = new KeyBinding(RequestResetCommand, KeyGestures.ResetGesture);
    }



    public DelegateCommand ManualStartCommand
    {
        // ??= builds the command on the first read and returns the same instance on every later
        // read.
        get { return _manualStartCommand ??= new DelegateCommand(ManualStart); }
    }

    public DelegateCommand RequestResetCommand
    {
        get { return _requestResetCommand ??= new DelegateCommand(RequestReset); }
    }

    /// <summary>
    /// The connection is resolved on every access rather than cached. Each call therefore uses
    /// whatever connection the manager reports as current at that moment, which can change between
    /// the awaits in OnNavigatedFrom.
    /// </summary>
    private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    #endregion Constructors

    /// <summary>
    /// Returning true makes Prism reuse this instance for every navigation to the view, which is
    /// what lets _settings, _session and the help context survive between visits.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }


    /// <summary>
    /// async void navigation callback. Navigation does not wait for the server calls below, and
    /// every exception is caught here and logged instead of propagating.
    /// </summary>
    public async void OnNavigatedFrom(NavigationContext navigationContext)
    {
        try
        {
            // Without a completed load there is nothing to save or revert. In that case no exit
            // events are published, but the key bindings below are still unregistered.
            if (_settings != null && _session != null)
            {
                var savePackage = new SaveSettingsPackage
                                  {
                                      SwimmingSettings = _settings,
                                      SessionSpecificSettings = _session.Settings,
                                  };

                // A missing parameter comes back as null and counts as false. If "save" is absent,
                // the settings are reverted, and if "saveDefaults" is absent, defaults are left
                // alone.
                var saveParameter = navigationContext.Parameters["save"];
                var saveDefaultsParameter = navigationContext.Parameters["saveDefaults"];

                if (saveParameter != null && (bool)saveParameter)
                {
                    // The save command runs before anything is sent. Its handlers get the package
                    // first, and the later steps read what they left in it: OfferToUpdateStartEnd,
                    // EventsToSave, SessionIdToSave and SwimMeetToSave.
                    _commandService.SaveSettingsCommand.Execute(savePackage);
                    // Start-end changes are applied to EventsToSave before the sequence upload
                    // below, so the upload carries the adjusted values.
                    await ProcessCrossTabSettingsChanges(savePackage);
                    // Defaults are only written during a save, never during a revert, and are
                    // built from the same package after the save handlers have run.
                    if (saveDefaultsParameter != null && (bool)saveDefaultsParameter)
                        await SetSettingsAsDefaultsAsync(savePackage);


                    if (savePackage.EventsToSave != null)
                        try
                        {
                            // The event sequence goes up in three stages: clear, chunked updates,
                            // finalize phasing indexes. For example, 65 events make 1 clear call,
                            // 3 update calls (30, 30, 5) and 1 finalize call. If any stage fails,
                            // the error is logged, the remaining stages are skipped, and the swim
                            // meet and settings updates still run.
                            var info = new UpdateEventsSequenceForSessionInfo(savePackage.SessionIdToSave, null,
                                                                              EventSequenceUpdateStage
                                                                                  .ClearExistingSequences);
                            await TimerClient.UpdateEventsSequenceForSessionAsync(info);

                            // Chunk yields arrays of up to 30 items, and the last chunk may be
                            // shorter. Each chunk is a separate awaited server call, sent in
                            // sequence order.
                            foreach (var chunk in savePackage.EventsToSave.Chunk(30))
                            {
                                info = new UpdateEventsSequenceForSessionInfo(savePackage.SessionIdToSave, chunk,
                                                                              EventSequenceUpdateStage.UpdateSequences);
                                await TimerClient.UpdateEventsSequenceForSessionAsync(info);
                            }

                            info = new UpdateEventsSequenceForSessionInfo(savePackage.SessionIdToSave, null,
                                                                          EventSequenceUpdateStage.FinalizePhasingIndexes);
                            await TimerClient.UpdateEventsSequenceForSessionAsync(info);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogErrorWithCallerName(ex);
                        }

                    // The swim meet is only sent when the save handlers put one in the package,
                    // and it is tagged with the current course id.
                    if (savePackage.SwimMeetToSave != null)
                        await TimerClient.UpdateSwimMeetAsync(new UpdateSwimMeetInfo(ClientConstants.CurrentCourseId, savePackage.SwimMeetToSave));

                    // Global settings are sent before session settings. An exception from either
                    // call goes to the outer catch, which also bypasses the exit events and the
                    // key-binding unregistration below.
                    await TimerClient.UpdateSwimmingSettingsAsync(_settings);

                    var sessionSettingsInfo = new UpdateSessionSettingsInfo(ClientConstants.CurrentCourseId, _session.Id,
                                                              _session.Settings);
                    await TimerClient.UpdateSessionSettingsAsync(sessionSettingsInfo);
                }
                else
                {
                    // A revert is timed, and its elapsed milliseconds are logged at information
                    // level.
                    var sw = Stopwatch.StartNew();
                    _commandService.RevertSettingsCommand.Execute(savePackage);
                    sw.Stop();
                    _logger.LogInformation($"Revert Settings: {sw.ElapsedMilliseconds}");
                }

                // The two events are published on a thread-pool task that is not awaited.
                // OnNavigatedFrom does not wait for subscribers, and the SettingsExitedEvent true
                // value pairs with the false published in OnNavigatedTo.
                _ = Task.Run(() =>
                             {
                                 _eventAggregator.GetEvent<SettingsExitedEvent>().Publish(true);
                                 _eventAggregator.GetEvent<SettingsChangedEvent>().Publish(null);
                             });
            }


            // The same binding instances registered in OnNavigatedTo are handed back, so manual
            // start and reset shortcuts stop working outside the settings screen.
            _eventAggregator.GetEvent<KeySequenceUnregistrationEvent>().Publish(_manualStartBinding);
            _eventAggregator.GetEvent<KeySequenceUnregistrationEvent>().Publish(_resetBinding);
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex);
        }
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // The connection is taken as the base ITimerClient because only its ServerInfo is needed
        // here.
        var connection = _timerClientManager.GetCurrentConnection<ITimerClient>();

        // The toolbar region gets the same navigation parameters as this view.
        _regionManager.RequestNavigate("ToolBarRegion", new Uri("SettingsToolBar", UriKind.Relative),
                                       navigationContext.Parameters);


        // The caller must supply "canGoBack" as a bool. True means full editing with a fresh
        // server load; false puts the region manager into update-only mode without loading.
        var canGoBack = (bool)navigationContext.Parameters["canGoBack"];
        if (canGoBack)
        {
            _regionManager.DisableUpdateOnlyMode();
            // The load is started and not awaited, so the rest of this method runs before settings
            // arrive. Load failures are logged inside LoadSettingsFromServer.
            _ = LoadSettingsFromServer();
            _eventAggregator.GetEvent<SettingsExitedEvent>().Publish(false);
        }
        else
        {
            _regionManager.EnableUpdateOnlyMode();
        }

        // The updates view is hidden on an internal backplane for any course other than course 1,
        // and separately whenever the client runs in demo mode.
        if (connection.ServerInfo.BackplaneType == BackplaneType.Internal &&
            ClientConstants.CurrentCourseId != 1)
            _regionManager.HideUpdatesView();

        if (ClientSettings.Instance.IsDemo)
            _regionManager.HideUpdatesView();

        // Republishing the stored context as active restores the settings help that was showing
        // when the screen was last used.
        if (_lastHelpContext != null)
            _eventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
                new HelpContextChangedEventArgs(true, _lastHelpContext, _lastHelpViewName));


        // Only the exact value "SessionSpecificSettings" moves the tab region. Any other value, or
        // a missing one, leaves the tab region where it was.
        if ((string)navigationContext.Parameters["settingsPage"] == "SessionSettingsView")
        {
            _regionManager.RequestNavigate("SettingsTabRegion", "SessionSettingsView", NavigationCallback,
                                           navigationContext.Parameters);
        }

        // Registration happens last, after the toolbar and tab navigation requests, and is undone
        // in OnNavigatedFrom.
        _eventAggregator.GetEvent<KeySequenceRegistrationEvent>().Publish(_manualStartBinding);
        _eventAggregator.GetEvent<KeySequenceRegistrationEvent>().Publish(_resetBinding);
    }

    public int NavigationDepth => -1;

    private void HelpContextChanged(HelpContextChangedEventArgs args)
    {
        // Only active contexts from views whose name contains "Settings" (ordinal, case-sensitive)
        // are kept. Other contexts are ignored, so help for other screens never overwrites the
        // stored settings help.
        if (args.IsActive && args.ViewName.Contains("Settings", StringComparison.Ordinal))
        {
            _lastHelpContext = args.HelpDictionary;
            _lastHelpViewName = args.ViewName;
        }
    }


    /// <summary>
    /// Fills _settings and _session one after the other, then hands both to the tabs. If the
    /// session fetch fails, _settings already holds the new value while _session keeps its previous
    /// one.
    /// </summary>
    private async Task LoadSettingsFromServer()
    {
        try
        {
            _settings = await TimerClient.GetSwimmingSettingsAsync();
            // The session id comes from the Session instance registered in the container under the
            // ClientConstants.CurrentSession key, not from the navigation parameters.
            var sessionId = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id;
            // The extra strings name related data to fetch with the session, so its settings
            // arrive with scoreboard mappings and per-course lane mappings, which
            // SetSettingsAsDefaultsAsync indexes into.
            _session = await TimerClient.GetSessionAsync(sessionId, "Settings", "Settings.ScoreboardMappings",
                                                         "Settings.PerCourseLaneMappings");

            var savePackage = new SaveSettingsPackage
                              {
                                  SwimmingSettings = _settings, SessionSpecificSettings = _session.Settings,
                              };

            // The load command hands the freshly fetched objects to every registered tab handler.
            _commandService.LoadSettingsCommand.Execute(savePackage);
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex);
        }
    }

    private void ManualStart()
    {
        _eventAggregator.GetEvent<ManualStartEvent>().Publish(true);
    }

    private void NavigationCallback(NavigationResult navigationResult)
    {
        // The navigation result is logged at debug level. A null result or Result logs a null
        // message rather than throwing.
        _logger.LogDebug(navigationResult?.Result?.ToString());
    }

    /// <summary>
    /// Applies a cross-tab consequence of the session settings. When the save handlers set
    /// OfferToUpdateStartEnd and the user answers yes, each event to save gets its start end from
    /// the session settings. For example, an event with EvenLengthCount true gets
    /// EvenLengthRaceStartEnd, and one with false gets OddLengthRaceStartEnd. Events are changed in
    /// place, before they are uploaded.
    /// </summary>
    private async Task ProcessCrossTabSettingsChanges(SaveSettingsPackage saveSettingsPackage)
    {
        if (saveSettingsPackage.OfferToUpdateStartEnd)
        {
            if (await _dialogService.ShowYesNoQuestionAsync(Properties.Resources.OfferToUpdateStartEnd))
            foreach (var se in saveSettingsPackage.EventsToSave)
                se.StartEnd = se.EvenLengthCount
                                  ? saveSettingsPackage.SessionSpecificSettings.EvenLengthRaceStartEnd
                                  : saveSettingsPackage.SessionSpecificSettings.OddLengthRaceStartEnd;

        }
    }

    private void RequestReset()
    {
        _eventAggregator.GetEvent<RequestResetEvent>().Publish();
    }

    /// <summary>
    /// Fetches factory defaults and loads them into the tabs. The session-specific part is derived
    /// from the same settings object through GetSessionSpecificCopy. Nothing is sent to the server
    /// here, so the values only persist if the user later leaves with "save" set.
    /// </summary>
    private async void RestoreFactoryDefaults()
    {
        try
        {
            var swimmingSettings = await TimerClient.GetFactoryDefaultsAsync();

            var savePackage = new SaveSettingsPackage
                              {
                                  SwimmingSettings = swimmingSettings,
                                  SessionSpecificSettings = swimmingSettings.GetSessionSpecificCopy()
                              };

            _commandService.LoadSettingsCommand.Execute(savePackage);
            // Publishing IsChanged with this type's full name as PageName marks the settings as
            // modified after a restore, even though no individual tab edited anything.
            _eventAggregator.GetEvent<SettingsPropertyChangedEvent>().Publish(
                new SettingsPropertyChangedEventParameters {IsChanged = true, PageName = GetType().FullName});

            await _dialogService.ShowMessageAsync(string.Format(Properties.Resources.DefaultsHaveBeenRestored,
                                                          Properties.Resources.Factory));
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex);
        }
    }

    private async void RestoreUserDefaults()
    {
        try
        {
            // Identical to RestoreFactoryDefaults except for the source of the defaults and the
            // word used in the confirmation message.
            var swimmingSettings = await TimerClient.GetUserDefaultsAsync();

            var savePackage = new SaveSettingsPackage
                              {
                                  SwimmingSettings = swimmingSettings,
                                  SessionSpecificSettings = swimmingSettings.GetSessionSpecificCopy()
                              };

            _commandService.LoadSettingsCommand.Execute(savePackage);
            _eventAggregator.GetEvent<SettingsPropertyChangedEvent>().Publish(
                new SettingsPropertyChangedEventParameters {IsChanged = true, PageName = GetType().FullName});


            await _dialogService.ShowMessageAsync(string.Format(Properties.Resources.DefaultsHaveBeenRestored,
                                                          Properties.Resources.User));
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex);
        }
    }

    /// <summary>
    /// async void command handler: it needs a completed load, and until one has filled _session
    /// the failure is only logged.
    /// </summary>
    private async void SetCurrentSettingsAsDefaults()
    {
        try
        {
            // Unlike the package built on exit, this one is flagged JustGatherDefaults before the
            // save handlers see it, and it is followed only by the defaults write, not by any
            // server save of the settings.
            var saveSettingsPackage = new SaveSettingsPackage
                                      {
                                          SwimmingSettings = _settings,
                                          SessionSpecificSettings = _session.Settings,
                                          JustGatherDefaults = true
                                      };

            _commandService.SaveSettingsCommand.Execute(saveSettingsPackage);
            await SetSettingsAsDefaultsAsync(saveSettingsPackage);
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex);
        }
    }

    /// <summary>
    /// Builds a fresh SwimmingSettings that holds only default values. It mixes session-level
    /// values (lanes, pool, timing, scoreboard, display) from SessionSpecificSettings with global
    /// values (wireless, beeper, hardware pools and ends) from SwimmingSettings. Lane mappings come
    /// from the PerCourseLaneMappings entry at CurrentCourseId - 1, so course 1 reads index 0 and
    /// course 2 reads index 1. ScoreboardMappings is copied into a new collection, but the mapping
    /// items inside it are the same objects.
    /// </summary>
    private async Task SetSettingsAsDefaultsAsync(SaveSettingsPackage saveSettingsPackage)
    {
        var settings = new SwimmingSettings
                       {
                           DefaultAlwaysOffLanes = saveSettingsPackage.SessionSpecificSettings.AlwaysOffLanes,
                           DefaultFirstLane = saveSettingsPackage.SessionSpecificSettings.FirstLane,
                           DefaultLaneMapping = saveSettingsPackage.SessionSpecificSettings
                                                                   .PerCourseLaneMappings[
                                                                       ClientConstants.CurrentCourseId - 1]
                                                                   .NearEndLaneMapping,
                           DefaultFarEndLaneMapping = saveSettingsPackage.SessionSpecificSettings
                                                                         .PerCourseLaneMappings[
                                                                             ClientConstants.CurrentCourseId - 1]
                                                                         .FarEndLaneMapping,
                           DefaultLanesInPool = saveSettingsPackage.SessionSpecificSettings
                                                                   .PerCourseLaneMappings[
                                                                       ClientConstants.CurrentCourseId - 1]
                                                                   .LanesInPool,
                           DefaultPoolLength = saveSettingsPackage.SessionSpecificSettings.PoolLength,
                           DefaultPoolUnit = saveSettingsPackage.SessionSpecificSettings.PoolUnit,
                           TimingResolution = saveSettingsPackage.SessionSpecificSettings.TimingResolution,
                           PadDelayAtStart = saveSettingsPackage.SessionSpecificSettings.PadDelayAtStart,
                           NearEndPadDelay = saveSettingsPackage.SessionSpecificSettings.NearEndPadDelay,
                           FarEndPadDelay = saveSettingsPackage.SessionSpecificSettings.FarEndPadDelay,
                           RelayJudgingInterval = saveSettingsPackage.SessionSpecificSettings.RelayJudgingInterval,
                           BackupComparisonInterval = saveSettingsPackage.SessionSpecificSettings
                                                                         .BackupComparisonInterval,
                           BackupButtonAdjustment = saveSettingsPackage.SessionSpecificSettings.BackupButtonAdjustment,
                           NearEndPrimaryFinish = saveSettingsPackage.SessionSpecificSettings.NearEndPrimaryFinish,
                           FarEndPrimaryFinish = saveSettingsPackage.SessionSpecificSettings.FarEndPrimaryFinish,
                           NearEndRelayJudgingDevice = saveSettingsPackage.SessionSpecificSettings
                                                                          .NearEndRelayJudgingDevice,
                           FarEndRelayJudgingDevice = saveSettingsPackage.SessionSpecificSettings
                                                                         .FarEndRelayJudgingDevice,
                           OddLengthRaceStartEnd = saveSettingsPackage.SessionSpecificSettings.OddLengthRaceStartEnd,
                           EvenLengthRaceStartEnd = saveSettingsPackage.SessionSpecificSettings
                                                                       .EvenLengthRaceStartEnd,
                           RecordBackupSplits = saveSettingsPackage.SessionSpecificSettings.RecordBackupSplits,
                           PromoteInputsFarEnd = saveSettingsPackage.SessionSpecificSettings.PromoteInputsFarEnd,
                           PromoteInputsNearEnd = saveSettingsPackage.SessionSpecificSettings.PromoteInputsNearEnd,
                           SplitDisplayTime1 = saveSettingsPackage.SessionSpecificSettings.SplitDisplayTime1,
                           SplitDisplayTime2 = saveSettingsPackage.SessionSpecificSettings.SplitDisplayTime2,
                           PostIntermediatePlaces = saveSettingsPackage.SessionSpecificSettings
                                                                       .PostIntermediatePlaces,
                           ScoreboardSplits = saveSettingsPackage.SessionSpecificSettings.ScoreboardSplits,
                           ShowStartReactionTimes = saveSettingsPackage.SessionSpecificSettings.ShowStartReactionTimes,
                           AutomaticallyAdjustLaneMalfunction = saveSettingsPackage.SessionSpecificSettings
                                                                                   .AutomaticallyAdjustLaneMalfunction,
                           ScoreboardMappings =
                               new ObservableCollection<ScoreboardMapping>(
                                   saveSettingsPackage.SessionSpecificSettings.ScoreboardMappings),
                           DisableStartReactionForBackstroke = saveSettingsPackage.SessionSpecificSettings
                                                                                  .DisableStartReactionForBackstroke,
                           ClearLanesOnNextRace = saveSettingsPackage.SessionSpecificSettings.ClearLanesOnNextRace,
                           EmulateTenLaneNumber = saveSettingsPackage.SessionSpecificSettings.EmulateTenLaneNumber,
                           LengthsCountDirection = saveSettingsPackage.SessionSpecificSettings.LengthsCountDirection,
                           ModuleOrder = saveSettingsPackage.SessionSpecificSettings.ModuleOrder,
                           ModulesUsed = saveSettingsPackage.SessionSpecificSettings.ModulesUsed,
                           Use24HourClock = saveSettingsPackage.SessionSpecificSettings.Use24HourClock,
                           ShowSecondsOnTimeOfDay = saveSettingsPackage.SessionSpecificSettings.ShowSecondsOnTimeOfDay,
                           NameCasing = saveSettingsPackage.SessionSpecificSettings.NameCasing,
                           NameFormat = saveSettingsPackage.SessionSpecificSettings.NameFormat,
                           RecordFlag = saveSettingsPackage.SessionSpecificSettings.RecordFlag,
                           ScoreboardIntensity = saveSettingsPackage.SessionSpecificSettings.ScoreboardIntensity,
                           EnableWireless = saveSettingsPackage.SwimmingSettings.EnableWireless,
                           BeeperVolume = saveSettingsPackage.SwimmingSettings.BeeperVolume,
                           WirelessChannel = saveSettingsPackage.SwimmingSettings.WirelessChannel,
                           WirelessPan = saveSettingsPackage.SwimmingSettings.WirelessPan,
                           GoverningBody = saveSettingsPackage.SwimmingSettings.GoverningBody,
                           AllowPerLaneDistanceSetting =
                               saveSettingsPackage.SwimmingSettings.AllowPerLaneDistanceSetting,
                           MMAlphaUdpServiceMode = saveSettingsPackage.SwimmingSettings.MMAlphaUdpServiceMode,
                           DefaultScoreboardPhasingTime = saveSettingsPackage.SessionSpecificSettings
                                                                             .ScoreboardPhasingTime,
                           DefaultScoreboardPhasingEnabled = saveSettingsPackage.SessionSpecificSettings
                                                                                .ScoreboardPhasingEnabled,
                           DefaultScoreboardSingleLineStepTime = saveSettingsPackage.SessionSpecificSettings
                                                                                    .ScoreboardSingleLineStepTime,
                           DefaultScoreboardSingleLineIncludePlaceOrder = saveSettingsPackage.SessionSpecificSettings
                                                                                   .ScoreboardSingleLineIncludePlaceOrder,
                           DefaultScoreboardSingleLineStepCount =
                               saveSettingsPackage.SessionSpecificSettings.ScoreboardSingleLineStepCount,
                           DefaultScoreboardSingleLineModuleListString = saveSettingsPackage.SessionSpecificSettings
                                                                                   .ScoreboardSingleLineModuleListString,
                           MissedTouchWarning = saveSettingsPackage.SessionSpecificSettings.MissedTouchWarning,
                           DefaultNearEndCableHarnessLaneMapping =
                               saveSettingsPackage.SessionSpecificSettings.NearEndCableHarnessLaneMapping,
                           DefaultFarEndCableHarnessLaneMapping = saveSettingsPackage.SessionSpecificSettings
                                                                                     .FarEndCableHarnessLaneMapping,
                           NearEndAdvancedLaneMappingString = saveSettingsPackage.SessionSpecificSettings
                                                                                 .PerCourseLaneMappings[
                                                                                     ClientConstants.CurrentCourseId -
                                                                                     1]
                                                                                 .NearEndAdvancedLaneMappingString,
                           FarEndAdvancedLaneMappingString = saveSettingsPackage.SessionSpecificSettings
                                                                                .PerCourseLaneMappings[
                                                                                    ClientConstants.CurrentCourseId - 1]
                                                                                .FarEndAdvancedLaneMappingString,
                           OnlyUseBackstrokeStartReactionForBackstrokeEvents = saveSettingsPackage.SessionSpecificSettings
                                                                                                  .OnlyUseBackstrokeStartReactionForBackstrokeEvents,
                           ScoreboardDisplayForDq =
                               saveSettingsPackage.SessionSpecificSettings.ScoreboardDisplayForDq,
                           ScoreboardDisplayForMissedFinish = saveSettingsPackage.SessionSpecificSettings
                                                                                 .ScoreboardDisplayForMissedFinish,
                           BlankRunningTime = saveSettingsPackage.SessionSpecificSettings.BlankRunningTime,
                           ArchLightOnDuringRaces = saveSettingsPackage.SwimmingSettings.ArchLightOnDuringRaces,
                           DefaultSkipBlanksWhilePhasing =
                               saveSettingsPackage.SessionSpecificSettings.SkipBlanksWhilePhasing,
                           KeepTimesOnBoardForOffLanesAfterReset = saveSettingsPackage.SessionSpecificSettings
                                                                                      .KeepTimesOnBoardForOffLanesAfterReset,
                           DefaultFarEndOptions = saveSettingsPackage.SessionSpecificSettings.DefaultFarEndOptions,
                           DefaultFarEndRelay = saveSettingsPackage.SwimmingSettings.DefaultFarEndRelay,
                           DefaultFarEndMaxRaceDistance =
                               saveSettingsPackage.SwimmingSettings.DefaultFarEndMaxRaceDistance,
                           BlueSquarePrimaryPool = saveSettingsPackage.SwimmingSettings.BlueSquarePrimaryPool,
                           BlueSquareOutputProtocol = saveSettingsPackage.SwimmingSettings.BlueSquareOutputProtocol,
                           BlackDiamondPrimaryPool = saveSettingsPackage.SwimmingSettings.BlackDiamondPrimaryPool,
                           BlackDiamondOutputProtocol = saveSettingsPackage.SwimmingSettings
                                                                           .BlackDiamondOutputProtocol,
                           WirelessPrimaryPool = saveSettingsPackage.SwimmingSettings.WirelessPrimaryPool,
                           NearEndCableHarnessEnd = saveSettingsPackage.SwimmingSettings.NearEndCableHarnessEnd,
                           FarEndCableHarnessEnd = saveSettingsPackage.SwimmingSettings.FarEndCableHarnessEnd,
                           NearEndCableHarnessPool = saveSettingsPackage.SwimmingSettings.NearEndCableHarnessPool,
                           FarEndCableHarnessPool = saveSettingsPackage.SwimmingSettings.FarEndCableHarnessPool,
                           TimerStartInputPool = saveSettingsPackage.SwimmingSettings.TimerStartInputPool,
                           TimerStartInputEnd = saveSettingsPackage.SwimmingSettings.TimerStartInputEnd,
                           TimerStartInputSpeedLightSegment = saveSettingsPackage.SwimmingSettings
                                                                                 .TimerStartInputSpeedLightSegment,
                           UseChampionshipSeedingForMmData = saveSettingsPackage.SessionSpecificSettings
                                                                                .UseChampionshipSeedingForMmData,
                           EventSkipMode = saveSettingsPackage.SessionSpecificSettings.EventSkipMode
                       };

        try
        {
            // A server failure is logged and not rethrown, so when this runs from OnNavigatedFrom
            // the event, swim meet and settings uploads still follow.
            await TimerClient.SetSettingsAsDefaultsAsync(settings);
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex);
        }
    }
}
