/*
 * Backs the race-data toolbar by exposing commands that either navigate the main region to another
 * view or forward print and quick-options requests to the shared CommandService. The race and
 * event print commands are enabled according to the details view chosen elsewhere. That choice
 * arrives through RaceDataSelectedItemChangedEvent only while this view is navigated to. A
 * separate update-available event drives the SettingsUpdateBadge text, and both handlers run on
 * the UI thread so bound properties can be set directly.
 */
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

public class RaceDataToolBarViewModel : Common.BaseClasses.ModelBase, INavigationAware
{
	private readonly Services.CommandService _commandService;
	private readonly IEventAggregator _eventAggregator;

	private DelegateCommand _goToDiagnosticsCommand;
	private DelegateCommand _goToMainCommand;
	private DelegateCommand _goToMeetManagementCommand;
	private DelegateCommand _goToSettingsCommand;
	private DelegateCommand _printAllCommand;
	private DelegateCommand _printCommand;
	private DelegateCommand _printEventCommand;
	/// <summary>
	/// Kept so that OnNavigatedFrom removes exactly the subscription made in OnNavigatedTo; it is
	/// null until the first navigation here.
	/// </summary>
	private SubscriptionToken? _raceDataSelectedItemSubscription;
	/// <summary>
	/// Written only by RaceDataSelectedItemChanged and read by both print CanExecute methods, so
	/// changes to it are not observed automatically.
	/// </summary>
	private bool _raceSelected;
	private string _reportType;
	private string _settingsUpdateBadge;
	private DelegateCommand _showQuickOptionsCommand;

	public RaceDataToolBarViewModel(IEventAggregator eventAggregator, Services.CommandService commandService)
	{
		_eventAggregator = eventAggregator;
		_commandService = commandService;
		// Subscribed here rather than in OnNavigatedTo, and OnNavigatedFrom does not remove it.
		_eventAggregator.GetEvent<UpdateAvailableEvent>()
			.Subscribe(UpdateAvailable, ThreadOption.UIThread);
	}

	/// <summary>
	/// Each command is created on first access and cached, so bindings and RaiseCanExecuteChanged
	/// calls reach the same instance.
	/// </summary>
	public DelegateCommand GoToDiagnosticsCommand => _goToDiagnosticsCommand ??= new DelegateCommand(GoToDiagnostics);

	public DelegateCommand GoToMainCommand => _goToMainCommand ??= new DelegateCommand(GoToMain);

	public DelegateCommand GoToMeetManagementCommand =>
		_goToMeetManagementCommand ??= new DelegateCommand(GoToMeetManagement);

	public DelegateCommand GoToSettingsCommand => _goToSettingsCommand ??= new DelegateCommand(GoToSettings);

	public DelegateCommand PrintAllCommand =>
		_printAllCommand ??= new DelegateCommand(PrintAll, CanPrintAll);

	public DelegateCommand PrintCommand =>
		_printCommand ??= new DelegateCommand(PrintCurrentRace, CanPrintCurrentRace);

	public DelegateCommand PrintEventCommand =>
		_printEventCommand ??= new DelegateCommand(PrintEvent, CanPrintEvent);

	public string ReportType
	{
		get => _reportType;
		set => SetProperty(ref _reportType, value);
	}

	public string SettingsUpdateBadge
	{
		get => _settingsUpdateBadge;
		set => SetProperty(ref _settingsUpdateBadge, value);
	}

	public DelegateCommand ShowQuickOptionsCommand => _showQuickOptionsCommand ??= new DelegateCommand(ShowQuickOptions);

	/// <summary>
	/// Returning true lets the region reuse this instance on every navigation to the view.
	/// </summary>
	public bool IsNavigationTarget(NavigationContext navigationContext) => true;

	public void OnNavigatedFrom(NavigationContext navigationContext)
	{
		_eventAggregator.GetEvent<RaceDataSelectedItemChangedEvent>()
			.Unsubscribe(_raceDataSelectedItemSubscription);
	}

	public void OnNavigatedTo(NavigationContext navigationContext)
	{
		// Only the latest token is kept, so this relies on OnNavigatedTo and OnNavigatedFrom
		// alternating.
		_raceDataSelectedItemSubscription  = _eventAggregator.GetEvent<RaceDataSelectedItemChangedEvent>()
													   .Subscribe(RaceDataSelectedItemChanged, ThreadOption.UIThread);
	}

	private bool CanPrintAll() => true;

	private bool CanPrintCurrentRace() => _raceSelected;

	private bool CanPrintEvent() => _raceSelected;

	/// <summary>
	/// Diagnostics and Settings also receive canGoBack=true, while Main and MeetManagement receive
	/// only the from marker.
	/// </summary>
	private void GoToDiagnostics()
	{
		var navigationParameters = new NavigationParameters();
		navigationParameters.Add("from", "RaceDataView");
		navigationParameters.Add("canGoBack", true);

		ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri("DiagnosticsView", UriKind.Relative), navigationParameters);
	}

	private void GoToMain()
	{
		var navigationParameters = new NavigationParameters();
		navigationParameters.Add("from", "RaceDataView");

		ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri("MainView", UriKind.Relative), navigationParameters);
	}

	private void GoToMeetManagement()
	{
		var navigationParameters = new NavigationParameters();
		navigationParameters.Add("from", "RaceDataView");
		ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri("MeetManagementView", UriKind.Relative), navigationParameters);
	}

	private void GoToSettings()
	{
		var navigationParameters = new NavigationParameters();
		navigationParameters.Add("from", "RaceDataView");
		navigationParameters.Add("canGoBack", true);

		ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri("SettingsView", UriKind.Relative), navigationParameters);
	}

	/// <summary>
	/// Each print action only forwards to a CommandService command with the argument true.
	/// </summary>
	private void PrintAll()
	{
		_commandService.PrintAllRacesCommand.Execute(true);
	}

	private void PrintCurrentRace()
	{
		_commandService.PrintCurrentRaceCommand.Execute(true);
	}

	private void PrintEvent()
	{
		_commandService.PrintEntireEventCommand.Execute(true);
	}

	/// <summary>
	/// For example, Race sets ReportType to the Race resource string and enables both print
	/// commands. Event disables them, and any other value disables them and also clears ReportType.
	/// </summary>
	private void RaceDataSelectedItemChanged(RaceDataDetailsView detailsView)
	{
		switch (detailsView)
		{
			case RaceDataDetailsView.Event:
				ReportType = Common.Properties.Resources.Event;
				_raceSelected = false;
				break;
			case RaceDataDetailsView.Race:
				ReportType = Common.Properties.Resources.Race;
				_raceSelected = true;
				break;
			default:
				ReportType = string.Empty;
				_raceSelected = false;
				break;
		}
		// Required because CanExecute reads the plain _raceSelected field; without these calls,
		// bound controls keep their previous enabled state.
		PrintCommand.RaiseCanExecuteChanged();
		PrintEventCommand.RaiseCanExecuteChanged();
	}

	private void ShowQuickOptions()
	{
		_commandService.ShowQuickOptionsCommand.Execute(true);
	}

	private void UpdateAvailable(bool isAvailable)
	{
		// True shows an up-arrow badge and false clears it to an empty string.
		if (isAvailable)
		{
			SettingsUpdateBadge = @"↑";
		}
		else
		{
			SettingsUpdateBadge = string.Empty;
		}
	}
}
