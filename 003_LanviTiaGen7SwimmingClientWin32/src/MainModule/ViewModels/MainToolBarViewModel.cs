/*
 * Backs a Prism main toolbar by exposing commands that either navigate "MainRegion" to the
 * diagnostics, meet-management or settings views, or forward to commands held by the shared
 * CommandService for race data, printing and quick options. The constructor subscribes to
 * update-available, race-reset and race-started events on the UI thread. Race events flip IsReset
 * and _startedOnce, then re-query the diagnostics and print commands so their enabled state
 * follows the race. Diagnostics is allowed only while reset, and printing only when reset after at
 * least one start.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;

public class MainToolBarViewModel : ModelBase, INavigationAware
{
    private readonly CommandService                            _commandService;
    private readonly IEventAggregator      _eventAggregator;
    private readonly IRegionManager        _regionManager;
    private          DelegateCommand       _goToDiagnosticsCommand;
    private          DelegateCommand       _goToMeetManagementCommand;
    private          DelegateCommand       _goToRaceDataCommand;
    private          DelegateCommand       _goToSettingsCommand;
    /// <summary>
    /// Starts true in the constructor; RaceStart sets it false and RaceReset sets it back to true.
    /// </summary>
    private          bool                  _isReset;
    private          bool                  _isUpdateAvailable;
    private          DelegateCommand       _printCommand;
    private          string                _settingsUpdateBadge;
    private          DelegateCommand       _showQuickOptionsCommand;
    /// <summary>
    /// Set to true on the first race start and never cleared in this class, so printing stays
    /// disabled until some race has started.
    /// </summary>
    private          bool                  _startedOnce;
    private          double                _toolBarWidth;

    /// <inheritdoc />
    public MainToolBarViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, CommandService commandService)
    {
        _regionManager  = regionManager;
        _eventAggregator = eventAggregator;
        _commandService = commandService;

        // ThreadOption.UIThread runs these handlers on the UI thread, so bound property changes
        // and CanExecute re-queries happen where the view can observe them.
        _eventAggregator.GetEvent<UpdateAvailableEvent>().Subscribe(UpdateAvailable, ThreadOption.UIThread);
        _eventAggregator.GetEvent<RaceResetEvent>().Subscribe(RaceReset, ThreadOption.UIThread);
        _eventAggregator.GetEvent<RaceStartedEvent>().Subscribe(RaceStart, ThreadOption.UIThread);

        IsReset     = true;
        _startedOnce = false;

        PropertyChanged += OnPropertyChanged;
    }

    /// <summary>
    /// Each command is created on first access with ??= and cached, so later RaiseCanExecuteChanged
    /// calls reach the same instance the view bound to.
    /// </summary>
    public DelegateCommand GoToDiagnosticsCommand => _goToDiagnosticsCommand ??= new DelegateCommand(GoToDiagnostics, CanGoToDiagnostics);



    public DelegateCommand GoToMeetManagementCommand => _goToMeetManagementCommand ??= new DelegateCommand(GoToMeetManagement);



    public DelegateCommand GoToRaceDataCommand => _goToRaceDataCommand ??= new DelegateCommand(GoToRaceData);

    public DelegateCommand GoToSettingsCommand => _goToSettingsCommand ??= new DelegateCommand(GoToSettings);

    public bool IsReset
    {
        get => _isReset;
        set => SetProperty(ref _isReset, value);
    }

    public bool IsUpdateAvailable
    {
        get => _isUpdateAvailable;
        set => SetProperty(ref _isUpdateAvailable, value);
    }

    public DelegateCommand PrintCommand => _printCommand ??= new DelegateCommand(PrintCurrentRace, CanPrintCurrentRace);

    public string SettingsUpdateBadge
    {
        get => _settingsUpdateBadge;
        set => SetProperty(ref _settingsUpdateBadge, value);
    }

    public DelegateCommand ShowQuickOptionsCommand => _showQuickOptionsCommand ??= new DelegateCommand(ShowQuickOptions);


    public double ToolBarWidth
    {
        get => _toolBarWidth;
        set => SetProperty(ref _toolBarWidth, value);
    }


    /// <inheritdoc />
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true lets Prism reuse this instance for every navigation request that targets
        // this view model.
        return true;
    }

    /// <inheritdoc />
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <inheritdoc />
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }

    private bool CanGoToDiagnostics()
    {
        return IsReset;
    }

    private bool CanPrintCurrentRace()
    {
        // Before any start, IsReset is true but _startedOnce is false, so printing is disabled;
        // during a race IsReset is false, so it stays disabled; after a start followed by a reset,
        // both are true and printing is enabled.
        return IsReset && _startedOnce;
    }

    private void GoToDiagnostics()
    {
        // The target view receives "from" and "canGoBack" parameters; meet-management navigation
        // passes only "from".
        var navParams = new NavigationParameters
                        {
                            { "from", "MainView" },
                            { "canGoBack", true }
                        };
        _regionManager.RequestNavigate("MainRegion", new Uri("DiagnosticsView", UriKind.Relative), navParams);
    }

    private void GoToMeetManagement()
    {
        var navParams = new NavigationParameters
                        {
                            { "from", "MainView" }
                        };
        _regionManager.RequestNavigate("MainRegion", new Uri("MeetManagementView", UriKind.Relative), navParams);
    }

    private void GoToRaceData()
    {
        // Delegates to CommandService, unlike the region navigation used by the other go-to
        // commands.
        _commandService.NavigateToRaceDataCommand.Execute(null);
    }

    private void GoToSettings()
    {
        var navParams = new NavigationParameters
                        {
                            { "from", "MainView" },
                            { "canGoBack", true }
                        };
        _regionManager.RequestNavigate("MainRegion", new Uri("SettingsView", UriKind.Relative), navParams);
    }

    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
    {
        if (propertyChangedEventArgs.PropertyName == nameof(ToolBarWidth))
        {
        }
    }

    private void PrintCurrentRace()
    {
        _commandService.PrintCurrentRaceCommand.Execute(true);
    }

    private void RaceReset(RaceResetEventInfo info)
    {
        IsReset = true;
        // DelegateCommand does not re-evaluate CanExecute when IsReset changes, so without these
        // calls the buttons would keep a stale enabled state.
        GoToDiagnosticsCommand.RaiseCanExecuteChanged();
        PrintCommand.RaiseCanExecuteChanged();
    }

    private void RaceStart(RaceStartedEventInfo info)
    {
        // Both flags are updated before the re-queries, so CanPrintCurrentRace and
        // CanGoToDiagnostics read the new values.
        _startedOnce  = true;
        IsReset       = false;
        GoToDiagnosticsCommand.RaiseCanExecuteChanged();
        PrintCommand.RaiseCanExecuteChanged();
    }

    private void ShowQuickOptions()
    {
        _commandService.ShowQuickOptionsCommand.Execute(true);
    }

    private void UpdateAvailable(bool isAvailable)
    {
        // The event payload is copied as-is, so a false value clears the flag.
        IsUpdateAvailable = isAvailable;
    }
}
