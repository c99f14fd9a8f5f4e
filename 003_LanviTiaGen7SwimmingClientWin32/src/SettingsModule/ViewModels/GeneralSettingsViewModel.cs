/*
 * View model for the general settings page: theme and accent, server discovery, animations, beeper
 * volume, default governing body, meet export folder, auto-connect, and the input/course mapping
 * dialog. The shared settings commands drive it in a fixed cycle. LoadSettings copies stored
 * values into bindable properties and into a SwimmingSettings shadow copy. SaveSettings writes
 * them back to the package and to the client settings stores, and RevertSettings restores the
 * theme captured at load time. Accent and dark-mode changes are applied to the running application
 * as soon as they are edited, except while LoadSettings is filling the page. Race start and reset
 * events decide whether the mapping dialog may open.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.BaseClasses;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Models;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpOverlay;
using MahApps.Metro.IconPacks;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using ControlzEx.Theming;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

/// <summary>
/// Settings page whose tracked properties use SetTrackedProperty and whose display-only or derived
/// properties use plain SetProperty.
/// </summary>
public sealed class GeneralSettingsViewModel : SettingsModelBase
{
    private readonly IContainerProvider _containerProvider;
    private readonly IDialogService _dialogService;
    private readonly ILogger<GeneralSettingsViewModel> _logger;
    private readonly ITimerClientManager _timerClientManager;

    /// <summary>
    /// One entry per theme color scheme, built once in the constructor and used to resolve
    /// SelectedAccent by name.
    /// </summary>
    private List<AccentColorData> _accents;
    private DelegateCommand _autoConnectCommand;
    private int _beeperVolume;
    /// <summary>
    /// Theme detected at the start of LoadSettings; RevertSettings reapplies it, so it must be
    /// captured before any accent or base-color edit.
    /// </summary>
    private Theme _currentTheme;
    private GoverningBody _defaultGoverningBody;
    private DelegateCommand _editIOCourseMappingsCommand;
    private bool _enableAnimations;
    private bool _enableMeetMgmtExport;
    private HelpDictionary _helpDictionary;
    private bool _isAutoConnect;
    private bool _isDarkTheme;
    private bool _isReset;
    /// <summary>
    /// True only while LoadSettings runs, so OnPropertyChanged does not apply theme changes for
    /// values that merely reflect what is already saved.
    /// </summary>
    private bool _loadingSettings;
    private string _meetMgmtExportPath;
    private MMAlphaUdpServiceMode _mmAlphaUdpServiceMode;
    private AccentColorData _selectedAccent;
    private DelegateCommand _selectMeetMgmtExportPathCommand;
    private ServerDiscoveryMode _serverDiscoveryMode;
    private string _serverIpAddress;
    /// <summary>
    /// Working copy of the mapping, output and pool fields. LoadSettings fills it, the mapping
    /// dialog callback edits it, and SaveSettings copies it into the outgoing package.
    /// </summary>
    private SwimmingSettings _shadowSettings;
    private DelegateCommand _showDatabaseMaintenanceCommand;
    private bool _showMappingButton;
    private bool _showUdpServiceMode;
    private DelegateCommand _testBeeperCommand;

    /// <summary>
    /// Filled in the constructor from a fixed list of neutral culture tags, in that list's order.
    /// </summary>
    private List<LanguageCode> _languages = new();

    //Constructors
    public GeneralSettingsViewModel(
        CommandService commandService,
        IContainerProvider containerProvider,
        ITimerClientManager timerClientManager,
        IEventAggregator eventAggregator,
        ILogger<GeneralSettingsViewModel> logger,
        IDialogService dialogService)
        : base(eventAggregator)
    {
        _containerProvider = containerProvider;
        _timerClientManager = timerClientManager;
        _logger = logger;
        _dialogService = dialogService;
        ShadowSettings = new SwimmingSettings();
        HelpDictionary = new HelpDictionary();
        // The mapping button is shown only when ClientConstants.CurrentCourseId equals 1.
        ShowMappingButton = ClientConstants.CurrentCourseId == 1;
        // These assignments run before PropertyChanged is hooked below, so they raise no handler
        // logic.
        IsAutoConnect = ClientAskedQuestions.Instance.AutoConnectTimer;
        ShowUdpServiceMode = true;
        IsActiveChanged += OnIsActiveChanged;
        // For each wanted tag, the neutral culture whose IETF tag matches exactly is used. A tag
        // with no matching culture on the machine is skipped, so the list can have fewer than
        // eight entries. For example, "de" gives the title-cased native name "Deutsch" and the
        // English name "German".
        var cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
        string[] wanted = { "en", "es", "fr", "de", "pt", "ru", "zh", "ar" };
        foreach (var lang in wanted)
        {
            var ci = cultures.FirstOrDefault(ci => ci.IetfLanguageTag == lang);
            if (ci == null)
            {
                continue;
            }

            var ti = ci.TextInfo;
            _languages.Add(new LanguageCode(lang, ti.ToTitleCase(ci.NativeName), ci.EnglishName));
        }


        // Groups every registered theme by color scheme and sorts the groups by name. Each group's
        // first theme supplies the foreground brush for the border and the showcase brush for the
        // swatch. The border brush is null when that resource is not a Brush.
        Accents = ThemeManager.Current.Themes
            .GroupBy(x => x.ColorScheme)
            .OrderBy(a => a.Key)
            .Select(a => new AccentColorData
            {
                Name = a.Key,
                BorderColorBrush = a.First().Resources["MahApps.Brushes.ThemeForeground"] as Brush,
                ColorBrush = a.First().ShowcaseBrush
            })
            .ToList();
        // Subscribed only after all initial values are set, so construction does not trigger theme
        // changes or command refreshes.
        PropertyChanged += OnPropertyChanged;

        //Command bindings  ====================================
        commandService.LoadSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(LoadSettings));
        // Each handler is registered on a shared composite command, so a single load, save or
        // revert reaches this page together with the other settings pages.
        commandService.SaveSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(SaveSettings));
        commandService.RevertSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(RevertSettings));

        // Both race events toggle IsReset, which refreshes whether the mapping dialog may open;
        // they are delivered on the UI thread because that refresh touches command state bound to
        // the view.
        EventAggregator.GetEvent<RaceStartedEvent>().Subscribe(RaceStarted, ThreadOption.UIThread);
        EventAggregator.GetEvent<RaceResetEvent>().Subscribe(RaceReset, ThreadOption.UIThread);
        // The payload is true when settings are being left; entering is ignored in the handler.
        EventAggregator.GetEvent<SettingsExitedEvent>().Subscribe(EnteringOrLeavingSettings, ThreadOption.UIThread);
    }

    //Properties
    public List<AccentColorData> Accents { get => _accents; set => SetProperty(ref _accents, value); }

    public int BeeperVolume
    {
        get => _beeperVolume;
        set => SetTrackedProperty(ref _beeperVolume, value);
    }

    public GoverningBody DefaultGoverningBody
    {
        get => _defaultGoverningBody;
        set => SetTrackedProperty(ref _defaultGoverningBody, value);
    }

    /// <summary>
    /// Created on first access. It can execute only while the race controller reports a reset
    /// state, and it is re-queried whenever IsReset changes.
    /// </summary>
    public DelegateCommand EditIOCourseMappingsCommand => _editIOCourseMappingsCommand ??=
        new(EditIOCourseMappings, CanEditIOCourseMappings);

    public bool EnableAnimations
    {
        get => _enableAnimations;
        set => SetTrackedProperty(ref _enableAnimations, value);
    }

    public bool EnableMeetMgmtExport
    {
        get => _enableMeetMgmtExport;
        set => SetTrackedProperty(ref _enableMeetMgmtExport, value);
    }

    /// <summary>
    /// Title text for this page, published as the current page when the page becomes active.
    /// </summary>
    public string HeaderInfo => Common.Properties.Resources.General;

    public HelpDictionary HelpDictionary { get => _helpDictionary; set => SetProperty(ref _helpDictionary, value); }

    /// <summary>
    /// Returns a new icon element on every read, so each caller gets its own instance instead of
    /// sharing one visual.
    /// </summary>
    public object Icon => new PackIconFontAwesome
    {
        Kind = PackIconFontAwesomeKind.SlidersSolid,
        Width = 32,
        Height = 32,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center
    };

    public bool IsAutoConnect
    {
        get => _isAutoConnect;
        set => SetTrackedProperty(ref _isAutoConnect, value);
    }

    public bool IsDarkTheme
    {
        get => _isDarkTheme;
        set => SetTrackedProperty(ref _isDarkTheme, value);
    }

    /// <summary>
    /// Set from ClientRaceController during LoadSettings, then kept current by the race started and
    /// race reset events.
    /// </summary>
    public bool IsReset { get => _isReset; set => SetProperty(ref _isReset, value); }

    /// <summary>
    ///     Gets or sets a value indicating the languages supported by the client.
    /// </summary>
    public List<LanguageCode> Languages { get => _languages; set => SetProperty(ref _languages, value); }

    public string MeetMgmtExportPath
    {
        get => _meetMgmtExportPath;
        set => SetTrackedProperty(ref _meetMgmtExportPath, value);
    }

    public MMAlphaUdpServiceMode MmAlphaUdpServiceMode
    {
        get => _mmAlphaUdpServiceMode;
        set => SetProperty(ref _mmAlphaUdpServiceMode, value);
    }

    /// <summary>
    ///     Gets or sets the original beeper volume value which is used when exiting settings
    /// </summary>
    public int originalBeeperVolume { get; set; }

    public AccentColorData SelectedAccent
    {
        get => _selectedAccent;
        set => SetTrackedProperty(ref _selectedAccent, value);
    }

    /// <summary>
    /// Created lazily and always executable; the folder dialog decides whether the path changes.
    /// </summary>
    public DelegateCommand SelectMeetMgmtExportPathCommand => _selectMeetMgmtExportPathCommand ??=
        new DelegateCommand(SelectMeetMgmtExportPath);

    public ServerDiscoveryMode ServerDiscoveryMode
    {
        get => _serverDiscoveryMode;
        set => SetTrackedProperty(ref _serverDiscoveryMode, value);
    }

    public string ServerIpAddress { get => _serverIpAddress; set => SetTrackedProperty(ref _serverIpAddress, value); }

    public SwimmingSettings ShadowSettings { get => _shadowSettings; set => SetProperty(ref _shadowSettings, value); }

    public DelegateCommand ShowDatabaseMaintenanceCommand => _showDatabaseMaintenanceCommand ??= new(ShowDatabaseMaintenance);

    public bool ShowMappingButton { get => _showMappingButton; set => SetProperty(ref _showMappingButton, value); }

    public bool ShowUdpServiceMode { get => _showUdpServiceMode; set => SetProperty(ref _showUdpServiceMode, value); }

    /// <summary>
    /// Enabled only for a volume above zero, and refreshed from OnPropertyChanged whenever
    /// BeeperVolume changes.
    /// </summary>
    public DelegateCommand TestBeeperCommand => _testBeeperCommand ??=
        new DelegateCommand(TestBeeper, CanTestBeeper);

    /// <summary>
    /// Resolved from the manager on every read, so each use targets whatever connection is current
    /// at that moment.
    /// </summary>
    private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    private bool CanEditIOCourseMappings() => IsReset;

    private bool CanTestBeeper() => BeeperVolume > 0;

    /// <summary>
    /// Runs when the mapping dialog closes. Without confirmation nothing is copied. A pool or
    /// segment left unselected stores null, because each selection is reduced to its id with a
    /// null-conditional access.
    /// </summary>
    private void EditCourseMappingsCallback(InputCourseMappingViewModel vm)
    {
        if (!vm.Confirmed)
        {
            return;
        }

        ShadowSettings.TimerStartInputPool = vm.SelectedTimerStartInputPool?.CourseId;
        ShadowSettings.TimerStartInputEnd = vm.TimerStartInputEnd;
        ShadowSettings.TimerStartInputSpeedLightSegment = vm.SelectedTimerStartInputSegment?.Id;
        ShadowSettings.NearEndCableHarnessPool = vm.SelectedNearEndCableHarnessPool?.CourseId;
        ShadowSettings.FarEndCableHarnessPool = vm.SelectedFarEndCableHarnessPool?.CourseId;
        ShadowSettings.NearEndCableHarnessEnd = vm.NearEndCableHarnessEnd;
        ShadowSettings.FarEndCableHarnessEnd = vm.FarEndCableHarnessEnd;
        ShadowSettings.BlueSquarePrimaryPool = vm.SelectedBlueSquarePool?.CourseId;
        ShadowSettings.BlackDiamondPrimaryPool = vm.SelectedBlackDiamondPool?.CourseId;
        ShadowSettings.BlueSquareOutputProtocol = vm.SelectedBlueSquareProtocol;
        ShadowSettings.BlackDiamondOutputProtocol = vm.SelectedBlackDiamondProtocol;
        ShadowSettings.WirelessPrimaryPool = vm.SelectedWirelessPrimaryPool?.CourseId;
    }

    /// <summary>
    /// Builds and opens the input/course mapping dialog from live system data, licence features and
    /// the shadow settings. It is async void, so the catch block is the only place its failures
    /// surface, and they are logged instead of thrown.
    /// </summary>
    private async void EditIOCourseMappings()
    {
        try
        {
            // get system status
            var systemStatus = await TimerClient.GetSystemCourseStatusAsync();

            // Serial mode follows the current connection's backplane type. Pool mapping is shown
            // only when the system can run more than one course at a time.
            var vm = new InputCourseMappingViewModel
            {
                IsSerial = _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>()
                               .ServerInfo.BackplaneType ==
                           BackplaneType.Serial,
                ShowPoolMapping = systemStatus.MaxSimultaneousCourses > 1
            };

            // The licensing service is optional. When it is not registered the licence is null,
            // every feature lookup below is null, no protocols are offered and the protocol
            // section stays hidden.
            var licensingService = _containerProvider.IsRegistered<ILicensingService>() ? ContainerLocator.Current.Resolve<ILicensingService>() : null;

            var license = licensingService != null ? await licensingService.GetLicense() : null;
            var daktronicsProtocol = license?.FeatureCollection?.FindFeature("SCBD_OUTPUT_DAK_RTD");
            var ctsProtocol = license?.FeatureCollection?.FindFeature("SCBD_OUTPUT_CTS_REALTIME");
            var timisOnlineProtocol = license?.FeatureCollection?.FindFeature("SCBD_OUTPUT_DELAYED_REALTIME");
            var omegaProtocol = license?.FeatureCollection?.FindFeature("SCBD_OUTPUT_OMEGA");
            var legacyProtocol = license?.FeatureCollection?.FindFeature("SCBD_OUTPUT_LEGACY485");

            // The protocol section appears when at least one of the five licence feature keys is
            // present, and each present key adds its matching output protocol below.
            vm.ShowProtocols = daktronicsProtocol != null ||
                               ctsProtocol != null ||
                               timisOnlineProtocol != null ||
                               omegaProtocol != null ||
                               legacyProtocol != null;

            if (daktronicsProtocol != null)
            {
                vm.AvailableProtocols.Add(ScoreboardOutputProtocol.Daktronics);
            }

            if (ctsProtocol != null)
            {
                vm.AvailableProtocols.Add(ScoreboardOutputProtocol.Cts);
            }

            if (timisOnlineProtocol != null)
            {
                vm.AvailableProtocols.Add(ScoreboardOutputProtocol.TimisOnline);
            }

            if (omegaProtocol != null)
            {
                vm.AvailableProtocols.Add(ScoreboardOutputProtocol.Omega);
            }

            if (legacyProtocol != null)
            {
                vm.AvailableProtocols.Add(ScoreboardOutputProtocol.LegacyGen7);
            }

            vm.AvailablePools = systemStatus.CourseStatus.ToList();
            // Wireless primary pool choices are limited to courses with id 1 or 2.
            vm.AvailablePoolsForWireless = systemStatus.CourseStatus.Where(c => c.CourseId <= 2).ToList();

            var candidateSegments = await TimerClient.GetAllSerialSegmentsAsync();

            // Only segments whose id is below the disconnected-system pseudo id can be chosen as
            // the start input segment.
            vm.AvailableSegments = candidateSegments.Where(s => s.Id < SerialSystemNodeConfiguration.DisconnectedSystemPseudoId).ToList();

            // Each stored id is matched against the freshly loaded choices. A stored id that is no
            // longer offered leaves the selection null, and confirming the dialog then writes null
            // back.
            vm.SelectedTimerStartInputPool = vm.AvailablePools.FirstOrDefault(p => p.CourseId == ShadowSettings.TimerStartInputPool);
            vm.TimerStartInputEnd = ShadowSettings.TimerStartInputEnd;
            vm.SelectedTimerStartInputSegment = vm.AvailableSegments.FirstOrDefault(s => s.Id == ShadowSettings.TimerStartInputSpeedLightSegment);
            vm.SelectedNearEndCableHarnessPool = vm.AvailablePools.FirstOrDefault(p => p.CourseId == ShadowSettings.NearEndCableHarnessPool);
            vm.SelectedFarEndCableHarnessPool = vm.AvailablePools.FirstOrDefault(p => p.CourseId == ShadowSettings.FarEndCableHarnessPool);
            vm.NearEndCableHarnessEnd = ShadowSettings.NearEndCableHarnessEnd;
            vm.FarEndCableHarnessEnd = ShadowSettings.FarEndCableHarnessEnd;
            vm.SelectedBlueSquarePool = vm.AvailablePools.FirstOrDefault(p => p.CourseId == ShadowSettings.BlueSquarePrimaryPool);
            vm.SelectedBlackDiamondPool = vm.AvailablePools.FirstOrDefault(p => p.CourseId == ShadowSettings.BlackDiamondPrimaryPool);
            vm.SelectedWirelessPrimaryPool = vm.AvailablePoolsForWireless.FirstOrDefault(p => p.CourseId == ShadowSettings.WirelessPrimaryPool);
            vm.SelectedBlueSquareProtocol = ShadowSettings.BlueSquareOutputProtocol;
            vm.SelectedBlackDiamondProtocol = ShadowSettings.BlackDiamondOutputProtocol;

            // The current connection's serial backplane flag is passed as the dialog's third
            // argument, and the callback copies confirmed values into ShadowSettings.
            _dialogService.ShowDialogFromViewModel(vm, EditCourseMappingsCallback,
                TimerClient.ServerInfo.BackplaneType == BackplaneType.Serial);
        }
        catch (System.Exception ex)
        {
            _logger.LogErrorWithCallerName(ex, "{0}|", nameof(EditIOCourseMappings));
        }
    }

    /// <summary>
    /// Only leaving matters here: it deactivates this page's help context, which OnIsActiveChanged
    /// otherwise does when the page loses focus.
    /// </summary>
    private void EnteringOrLeavingSettings(bool leaving)
    {
        if (leaving)
        {
            EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new(false, HelpDictionary, nameof(GeneralSettingsViewModel)));
        }
    }

    /// <summary>
    /// Contains no await, so it runs to completion synchronously and the _loadingSettings flag
    /// covers every assignment in it.
    /// </summary>
    private async void LoadSettings(SaveSettingsPackage settings)
    {
        _loadingSettings = true;
        //Remember the theme
        _currentTheme = ThemeManager.Current.DetectTheme(Application.Current);
        // Dark mode is inferred from the base color scheme name. No detected theme counts as
        // light.
        IsDarkTheme = _currentTheme?.BaseColorScheme.Contains("Dark", StringComparison.Ordinal) ??
                      false;

        // The stored server value is either one of the two keywords or an address. The address is
        // copied into ServerIpAddress only in the specific-IP case, so the field keeps its
        // previous value otherwise.
        if (ClientSettings.Instance.Server == "auto")
        {
            ServerDiscoveryMode = ServerDiscoveryMode.AutoDiscover;
        }
        else if (ClientSettings.Instance.Server == "local")
        {
            ServerDiscoveryMode = ServerDiscoveryMode.Local;
        }
        else
        {
            ServerDiscoveryMode = ServerDiscoveryMode.SpecificIp;
            ServerIpAddress = ClientSettings.Instance.Server;
        }

        EnableAnimations = ClientSettings.Instance.EnableAnimations;

        DefaultGoverningBody = settings.SwimmingSettings.GoverningBody;
        BeeperVolume = settings.SwimmingSettings.BeeperVolume;
        ShadowSettings.BlueSquarePrimaryPool = settings.SwimmingSettings.BlueSquarePrimaryPool;
        ShadowSettings.BlackDiamondPrimaryPool = settings.SwimmingSettings.BlackDiamondPrimaryPool;
        ShadowSettings.WirelessPrimaryPool = settings.SwimmingSettings.WirelessPrimaryPool;
        ShadowSettings.BlueSquareOutputProtocol = settings.SwimmingSettings.BlueSquareOutputProtocol;
        ShadowSettings.BlackDiamondOutputProtocol = settings.SwimmingSettings.BlackDiamondOutputProtocol;
        ShadowSettings.TimerStartInputPool = settings.SwimmingSettings.TimerStartInputPool;
        ShadowSettings.TimerStartInputEnd = settings.SwimmingSettings.TimerStartInputEnd;
        ShadowSettings.TimerStartInputSpeedLightSegment = settings.SwimmingSettings.TimerStartInputSpeedLightSegment;
        ShadowSettings.NearEndCableHarnessPool = settings.SwimmingSettings.NearEndCableHarnessPool;
        ShadowSettings.NearEndCableHarnessEnd = settings.SwimmingSettings.NearEndCableHarnessEnd;
        ShadowSettings.FarEndCableHarnessPool = settings.SwimmingSettings.FarEndCableHarnessPool;
        ShadowSettings.FarEndCableHarnessEnd = settings.SwimmingSettings.FarEndCableHarnessEnd;
        ShadowSettings.MMAlphaUdpServiceMode = settings.SwimmingSettings.MMAlphaUdpServiceMode;
        ShadowSettings.ArchLightOnDuringRaces = settings.SwimmingSettings.ArchLightOnDuringRaces;
        // Read from the race controller at load time; afterwards the race events update it.
        IsReset = _containerProvider.Resolve<ClientRaceController>().IsReset;

        //Make the editable accent match what was saved
        SelectedAccent = Accents.FirstOrDefault(a => a.Name == ClientSettings.Instance.Accent);

        EnableMeetMgmtExport = ClientSettings.Instance.EnableMeetMgmtExport;
        MeetMgmtExportPath = ClientSettings.Instance.MeetMgmtExportPath ?? string.Empty;

        //Watch ShadowSettings for changes - Manually tracked because it is a subobject
        ConfigureTrackedNotifyingObjects(ShadowSettings);

        _loadingSettings = false;
    }

    /// <summary>
    /// Becoming active publishes this page's header and enables its help context; becoming inactive
    /// disables the help context.
    /// </summary>
    private void OnIsActiveChanged(object sender, EventArgs eventArgs)
    {
        if (IsActive)
        {
            EventAggregator.GetEvent<CurrentSettingsPageChangedEvent>().Publish(HeaderInfo);
            EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new(true, HelpDictionary, nameof(GeneralSettingsViewModel)));
        }
        else
        {
            EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new(false, HelpDictionary, nameof(GeneralSettingsViewModel)));
        }
    }

    /// <summary>
    /// Accent and base-color edits are applied to the live application and announced as a "Theme"
    /// change at once. They are skipped during LoadSettings. Volume and reset changes only refresh
    /// the matching command's CanExecute state.
    /// </summary>
    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
    {
        switch (propertyChangedEventArgs.PropertyName)
        {
            case nameof(SelectedAccent):
                if (_loadingSettings)
                {
                    break;
                }

                // Assumes a non-null accent whenever the accent changes outside LoadSettings.
                ThemeManager.Current.ChangeThemeColorScheme(Application.Current,
                    SelectedAccent.Name);
                EventAggregator.GetEvent<SettingsChangedEvent>().Publish("Theme");
                break;
            case nameof(IsDarkTheme):
                if (_loadingSettings)
                {
                    break;
                }

                ThemeManager.Current.ChangeThemeBaseColor(Application.Current,
                    IsDarkTheme ? "Dark" : "Light");
                EventAggregator.GetEvent<SettingsChangedEvent>().Publish("Theme");
                break;
            case nameof(BeeperVolume):
                {
                    TestBeeperCommand.RaiseCanExecuteChanged();
                    break;
                }

            case nameof(IsReset):
                EditIOCourseMappingsCommand.RaiseCanExecuteChanged();
                break;
        }
    }

    private void RaceReset(RaceResetEventInfo info)
    {
        IsReset = true;
    }

    private void RaceStarted(RaceStartedEventInfo info)
    {
        IsReset = false;
    }

    /// <summary>
    /// Reapplies the color scheme and base color detected at load time, announces the change, and
    /// stores them as the saved accent and theme. When no theme was detected, it only re-saves the
    /// client settings as they are.
    /// </summary>
    public void RevertSettings(SaveSettingsPackage settings)
    {
        if (_currentTheme != null)
        {
            ThemeManager.Current.ChangeThemeColorScheme(Application.Current, _currentTheme.ColorScheme);
            ThemeManager.Current.ChangeThemeBaseColor(Application.Current, _currentTheme.BaseColorScheme);
            EventAggregator.GetEvent<SettingsChangedEvent>().Publish("Theme");
            ClientSettings.Instance.Theme = _currentTheme.BaseColorScheme;
            ClientSettings.Instance.Accent = _currentTheme.ColorScheme;
        }

        ClientSettings.Instance.SaveSettings();
    }

    /// <summary>
    /// Fills the shared package's swimming settings from this page and, unless only defaults are
    /// being gathered, also writes the client-level settings and the auto-connect answer to their
    /// own stores.
    /// </summary>
    private void SaveSettings(SaveSettingsPackage settings)
    {
        _logger.LogDebugWithCallerName("{0}: GeneralSettingsViewModel", nameof(SaveSettings));
        settings.SwimmingSettings.GoverningBody = DefaultGoverningBody;
        // Narrowing cast: a volume above 255 wraps, for example 256 becomes 0.
        settings.SwimmingSettings.BeeperVolume = (byte) BeeperVolume;
        settings.SwimmingSettings.BlueSquarePrimaryPool = ShadowSettings.BlueSquarePrimaryPool;
        settings.SwimmingSettings.BlackDiamondPrimaryPool = ShadowSettings.BlackDiamondPrimaryPool;
        settings.SwimmingSettings.WirelessPrimaryPool = ShadowSettings.WirelessPrimaryPool;
        settings.SwimmingSettings.BlueSquareOutputProtocol = ShadowSettings.BlueSquareOutputProtocol;
        settings.SwimmingSettings.BlackDiamondOutputProtocol = ShadowSettings.BlackDiamondOutputProtocol;
        settings.SwimmingSettings.TimerStartInputPool = ShadowSettings.TimerStartInputPool;
        settings.SwimmingSettings.TimerStartInputEnd = ShadowSettings.TimerStartInputEnd;
        settings.SwimmingSettings.TimerStartInputSpeedLightSegment = ShadowSettings.TimerStartInputSpeedLightSegment;
        settings.SwimmingSettings.NearEndCableHarnessPool = ShadowSettings.NearEndCableHarnessPool;
        settings.SwimmingSettings.NearEndCableHarnessEnd = ShadowSettings.NearEndCableHarnessEnd;
        settings.SwimmingSettings.FarEndCableHarnessPool = ShadowSettings.FarEndCableHarnessPool;
        settings.SwimmingSettings.FarEndCableHarnessEnd = ShadowSettings.FarEndCableHarnessEnd;
        settings.SwimmingSettings.MMAlphaUdpServiceMode = ShadowSettings.MMAlphaUdpServiceMode;
        settings.SwimmingSettings.ArchLightOnDuringRaces = ShadowSettings.ArchLightOnDuringRaces;

        // Gathering defaults stops after the package's swimming settings are filled, so the
        // server, theme, export and auto-connect values are not persisted.
        if (settings.JustGatherDefaults) //Leave here because the client settings will get saved by the new instance
        {
            return;
        }

        // An unrecognised discovery mode keeps the current server value instead of overwriting it.
        ClientSettings.Instance.Server = ServerDiscoveryMode switch
        {
            ServerDiscoveryMode.Local => "local",
            ServerDiscoveryMode.AutoDiscover => "auto",
            ServerDiscoveryMode.SpecificIp => ServerIpAddress,
            _ => ClientSettings.Instance.Server
        };

        // One value updates both the dialog service's live setting and the persisted client
        // setting.
        ClientSettings.Instance.EnableAnimations = _dialogService.EnableAnimations = EnableAnimations;

        EventAggregator.GetEvent<SettingsChangedEvent>().Publish("Theme");
        // Stores the base theme name, and keeps the previous accent when none is selected.
        ClientSettings.Instance.Theme = IsDarkTheme ? "BaseDark" : "BaseLight";
        ClientSettings.Instance.Accent = SelectedAccent?.Name ?? ClientSettings.Instance.Accent;
        ClientSettings.Instance.EnableMeetMgmtExport = EnableMeetMgmtExport;
        ClientSettings.Instance.MeetMgmtExportPath = MeetMgmtExportPath ?? string.Empty;
        ClientSettings.Instance.SaveSettings();

        // Auto-connect lives in a separate store and is saved separately, after the client
        // settings.
        ClientAskedQuestions.Instance.AutoConnectTimer = IsAutoConnect;
        ClientAskedQuestions.Instance.SaveSettings();
    }

    private void SelectMeetMgmtExportPath()
    {
        // Opens on the Desktop when no export path is set yet; otherwise it starts at the current
        // path.
        var dialog = new VistaFolderBrowserDialog
        {
            ShowNewFolderButton = true,
            SelectedPath = string.IsNullOrWhiteSpace(MeetMgmtExportPath)
                ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                : MeetMgmtExportPath,
            Multiselect = false
        };

        var result = dialog.ShowDialog();

        // A cancelled dialog (false) leaves the export path unchanged.
        if (result == false)
        {
            return;
        }

        MeetMgmtExportPath = dialog.SelectedPath;
    }

    /// <summary>
    /// Loads the meet list before the archive dialog is shown, so the dialog opens already
    /// populated. Errors are logged because the method is async void.
    /// </summary>
    private async void ShowDatabaseMaintenance()
    {
        try
        {
            var vm = new ArchiveMultipleMeetsViewModel(_timerClientManager);
            await vm.RefreshMeetsAsync();

            // No callback is passed, so nothing on this page changes when the dialog closes.
            _dialogService.ShowDialogFromViewModel(vm, null, false);
        }
        catch (System.Exception ex)
        {
            _logger.LogErrorWithCallerName(ex, "{0}|", nameof(ShowDatabaseMaintenance));
        }
    }

    /// <summary>
    /// Sends the current volume to the connected timer as a byte. The returned task is discarded,
    /// so the command returns without waiting for the beeper.
    /// </summary>
    private void TestBeeper()
    {
        _ = TimerClient.TestBeeperAsync((byte) BeeperVolume);
    }
}
