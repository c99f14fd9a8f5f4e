/*
 * Drives the race data screen. It shows a session's events as a tree, loads the lanes and times of
 * a selected heat from the timer connection, and lets the user edit times, toggle a false start,
 * post results to the scoreboard, print race summary reports and open a heat's raw race log.
 * OnNavigatedTo registers the view's commands with the shared CommandService, publishes its key
 * bindings, subscribes to race updates and loads the meet, session and event tree; OnNavigatedFrom
 * undoes each of those registrations. Selection drives the rest: OnPropertyChanged moves an event
 * selection on to its heat 1, and loads a heat selection into HeatWrapper and LaneCollection
 * through PopulateHeatData. The static report helpers build Telerik report data from race summary
 * rows and pick a landscape layout when a heat has more than ten lanes in use.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Models;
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
using LanviTia.Gen7.Swimming.MMConnections.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Extensions;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.ReportData;
using LanviTia.Gen7.Swimming.WpfCommon.Services.MeetMgmtExport;
using LanviTia.Gen7.Swimming.WpfCommon.ViewModels;
using LanviTia.ReportingData;
using LanviTia.WpfHelpers;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpOverlay;

using Microsoft.Extensions.Logging;

using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

using Telerik.Reporting;

using Properties = LanviTia.Gen7.Swimming.Common.Properties;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

/// <summary>
/// Prism calls OnNavigatedTo and OnNavigatedFrom each time this view is shown or left, so every
/// registration made on arrival has a matching removal on departure.
/// </summary>
public sealed class RaceDataViewModel : ModelBase, INavigationAware, INavigationDepth {
	private readonly CommandService _commandService;
	private readonly IContainerProvider _containerProvider;
	private readonly IDialogService _dialogService;
	private readonly IPopupService _popupService;
	private readonly IEventAggregator _eventAggregator;
	private readonly IExecute _execute;

	private readonly ILogger<RaceDataViewModel> _logger;

	/// <summary>
	/// The constructor builds these key bindings once. The same instances are published for
	/// registration on arrival and for unregistration on leaving, so they must not be rebuilt in
	/// between.
	/// </summary>
	private readonly InputBinding _manualStartBinding;
	private readonly InputBinding _nextEventKeyBinding;
	private readonly InputBinding _nextHeatKeyBinding;
	private readonly InputBinding _prevEventKeyBinding;
	private readonly InputBinding _prevHeatKeyBinding;

	private readonly InputBinding _resetBinding;

	/// <summary>
	/// Supplies the current timer connection; TimerClient asks it again on every access instead of
	/// keeping one connection.
	/// </summary>
	private readonly ITimerClientManager _timerClientManager;

	private List<Athlete>?                               _athletes;
	/// <summary>
	/// These lookups are passed, together with _teamsDictionary, to HeatWrapper.PopulateHeatData
	/// whenever a heat is loaded.
	/// </summary>
	private Dictionary<int, Athlete>?                    _athletesDictionary;
	private DelegateCommand?                             _changeFalseStartCommand;
	private DelegateCommand<int?>?                       _changeTextSizeCommand;
	/// <summary>
	/// Kept from the ClosePopupsEvent subscription so that OnNavigatedFrom can remove it;
	/// SavedRaceUpdatedEvent is removed by its handler delegate instead.
	/// </summary>
	private SubscriptionToken?                           _closePopupsEventSubscriptionToken;
	private int                                          _currentlyExpandedEvent;
	private DelegateCommand<Lane?>?                      _editBackupACommand;
	private DelegateCommand<Lane?>?                      _editBackupBCommand;
	private DelegateCommand<Lane?>?                      _editBackupCCommand;
	private DelegateCommand<Lane?>?                      _editFinishTimeCommand;
	private DelegateCommand<SplitTime?>?                 _editSplitTimeCommand;
	private DelegateCommand<Lane?>?                      _editStartReactionCommand;
	private EventSummaryViewModel?                       _eventSummaryViewModel;
	/// <summary>
	/// Holds one tree item per event of the loaded session whose EventNumber is nonzero. The event
	/// and heat navigation commands search it by event number.
	/// </summary>
	private ObservableCollection<SwimmingEventTreeViewModel>? _eventViewModels;
	private DelegateCommand?                             _exportMeetMgmtFileCommand;
	/// <summary>
	/// Created by the first PopulateHeatData call and filled again for every later heat.
	/// </summary>
	private HeatWrapper?                                 _heatWrapper;
	private HelpDictionary?                              _helpDictionary;
	private bool                                         _isLoading;
	private ICollectionView?                             _laneCollection;
	private DelegateCommand?                             _manualStartCommand;
	private DelegateCommand?                             _nextEventCommand;
	private DelegateCommand?                             _nextHeatCommand;
	private DelegateCommand?                             _previousEventCommand;
	private DelegateCommand?                             _previousHeatCommand;
	private DelegateCommand<bool?>?                      _printAllRacesCommand;
	private DelegateCommand<bool?>?                      _printCurrentRaceCommand;
	private DelegateCommand<bool?>?                      _printEntireEventCommand;
	private RaceDataDetailsView                          _raceDataDetailsView;
	private DelegateCommand?                             _requestResetCommand;
	private DelegateCommand?                             _scoreboardPostByLaneCommand;
	private DelegateCommand?                             _scoreboardPostByPlaceCommand;
	private TreeViewItemViewModel?                       _selectedItem;
	private Lane?                                        _selectedLane;
	private SwimMeet?                                    _selectedMeet;
	private Session?                                     _selectedSession;
	private ListCollectionView?                          _sessionEventsView;
	private DelegateCommand?                             _showRaceLogCommand;
	/// <summary>
	/// Holds LaneUp, LaneDown, PlaceUp or PlaceDown. The sort commands read only its "Up" suffix to
	/// decide the next direction.
	/// </summary>
	private string?                                      _sortKey;
	private DelegateCommand?                             _sortLanesByLaneNumberCommand;
	private DelegateCommand?                             _sortLanesByPlaceNumberCommand;
	private IEnumerable<Team>?                           _teams;
	private Dictionary<int, Team>?                       _teamsDictionary;
	private string?                                      _text;

	private long                               _pcInvocationTicks;
	private int                                _pcInvocationCount;

	/// <summary>
	/// Takes all dependencies from the container. The key bindings read the lazily built command
	/// properties, which therefore exist before any binding is published.
	/// </summary>
	public RaceDataViewModel(ITimerClientManager         timerClientManager,
	                         IContainerProvider          containerProvider,
	                         IEventAggregator            eventAggregator,
	                         CommandService              commandService,
	                         IExecute                    execute,
	                         IDialogService              dialogService,
	                         IPopupService               popupService,
	                         ILogger<RaceDataViewModel>  logger) {
		_timerClientManager = timerClientManager;
		_containerProvider = containerProvider;
		_eventAggregator = eventAggregator;
		_commandService = commandService;
		_execute = execute;
		_dialogService = dialogService;
		_popupService = popupService;
		_logger = logger;
		Text = "Race Data View";

		HelpDictionary = new HelpDictionary();

		// Stays attached for the view model's lifetime. OnNavigatedTo detaches it only while it
		// loads a session, then attaches it again.
		PropertyChanged += OnPropertyChanged;
		// Subscribed once, with delivery on the UI thread, because the handler refreshes lane
		// display state.
		_eventAggregator.GetEvent<SettingsChangedEvent>()
		                .Subscribe(SettingsChanged, ThreadOption.UIThread);

		_nextEventKeyBinding = new KeyBinding(NextEventCommand,
		                                      KeyGestures.NextEventNavigationGesture);
		_prevEventKeyBinding = new KeyBinding(PreviousEventCommand,
		                                      KeyGestures.PrevEventNavigationGesture);
		_nextHeatKeyBinding = new KeyBinding(NextHeatCommand,
		                                     KeyGestures.NextHeatNavigationGesture);
		_prevHeatKeyBinding = new KeyBinding(PreviousHeatCommand,
		                                     KeyGestures.PrevHeatNavigationGesture);
		_manualStartBinding = new KeyBinding(ManualStartCommand,
		                                     KeyGestures.ManualStartGesture);
		_resetBinding = new KeyBinding(RequestResetCommand, KeyGestures.ResetGesture);


		// Matches the ascending lane-number sort that PopulateHeatData gives a newly created lane
		// view.
		SortKey = "LaneUp";
	}

	// named group of prism commands
	public DelegateCommand ChangeFalseStartCommand => _changeFalseStartCommand ??= new DelegateCommand(ChangeFalseStart);
	public DelegateCommand<int?> ChangeTextSizeCommand => _changeTextSizeCommand ??= new DelegateCommand<int?>(ChangeTextSize);
	public int CurrentlyExpandedEvent {
		get => _currentlyExpandedEvent;
		set => SetProperty(ref _currentlyExpandedEvent, value);
	}
	public DelegateCommand<Lane?> EditBackupACommand => _editBackupACommand ??= new DelegateCommand<Lane?>(EditBackupA);
	public DelegateCommand<Lane?> EditBackupBCommand => _editBackupBCommand ??= new DelegateCommand<Lane?>(EditBackupB);
	public DelegateCommand<Lane?> EditBackupCCommand => _editBackupCCommand ??= new DelegateCommand<Lane?>(EditBackupC);
	public DelegateCommand<Lane?> EditFinishTimeCommand => _editFinishTimeCommand ??= new DelegateCommand<Lane?>(EditFinishTime);

	public DelegateCommand<SplitTime?> EditSplitTimeCommand => _editSplitTimeCommand ??= new DelegateCommand<SplitTime?>(EditSplitTime);

	public DelegateCommand<Lane?> EditStartReactionCommand => _editStartReactionCommand ??= new DelegateCommand<Lane?>(EditStartReaction);

	public EventSummaryViewModel? EventSummaryViewModel {
		get => _eventSummaryViewModel;
		set => SetProperty(ref _eventSummaryViewModel, value);
	}

	public DelegateCommand ExportMeetMgmtFileCommand =>
		_exportMeetMgmtFileCommand ??= new DelegateCommand(ExportMeetMgmtFile);

	public HeatWrapper? HeatWrapper {
		get => _heatWrapper;
		set => SetProperty(ref _heatWrapper, value);
	}
	public HelpDictionary? HelpDictionary {
		get => _helpDictionary;
		set => SetProperty(ref _helpDictionary, value);
	}

	public bool IsLoading {
		get => _isLoading;
		set => SetProperty(ref _isLoading, value);
	}
	/// <summary>
	/// Moves the LaneCollectionFilter handler from the old view to the new one, so only the current
	/// view hides inactive lanes. Assigning the instance already held does nothing and raises no
	/// change.
	/// </summary>
	public ICollectionView? LaneCollection {
		get => _laneCollection;
		set {
			if (value != _laneCollection) {
				if (_laneCollection?.Filter != null) {
					_laneCollection.Filter -= LaneCollectionFilter;
				}

				_laneCollection = value;
				if (_laneCollection != null) {
					_laneCollection.Filter += LaneCollectionFilter;
				}

				RaisePropertyChanged();
			}
		}
	}
	public DelegateCommand ManualStartCommand => _manualStartCommand ??= new DelegateCommand(ManualStart);
	public DelegateCommand NextEventCommand => _nextEventCommand ??= new DelegateCommand(NextEvent);
	public DelegateCommand NextHeatCommand => _nextHeatCommand ??= new DelegateCommand(NextHeat);

	public DelegateCommand PreviousEventCommand => _previousEventCommand ??= new DelegateCommand(PreviousEvent);
	public DelegateCommand PreviousHeatCommand => _previousHeatCommand ??= new DelegateCommand(PreviousHeat);

	public DelegateCommand<bool?> PrintAllRacesCommand => _printAllRacesCommand ??= new DelegateCommand<bool?>(PrintAllRaces);

	public DelegateCommand<bool?> PrintCurrentRaceCommand => _printCurrentRaceCommand ??= new DelegateCommand<bool?>(PrintSingleRace);

	public DelegateCommand<bool?> PrintEntireEventCommand => _printEntireEventCommand ??= new DelegateCommand<bool?>(PrintEntireEvent);

	/// <summary>
	/// The property has the same name as its type, so a reference such as RaceDataDetailsView.None
	/// resolves to the type's member under C#'s rule for a member named like its type.
	/// </summary>
	public RaceDataDetailsView RaceDataDetailsView {
		get => _raceDataDetailsView;
		set => SetProperty(ref _raceDataDetailsView, value);
	}

	public DelegateCommand RequestResetCommand => _requestResetCommand ??= new DelegateCommand(RequestReset);

	public DelegateCommand ScoreboardPostByLaneCommand => _scoreboardPostByLaneCommand ??= new DelegateCommand(ScoreboardPostByLane);

	public DelegateCommand ScoreboardPostByPlaceCommand => _scoreboardPostByPlaceCommand ??= new DelegateCommand(ScoreboardPostByPlace);

	public TreeViewItemViewModel? SelectedItem {
		get => _selectedItem;
		set => SetProperty(ref _selectedItem, value);
	}

	public Lane? SelectedLane {
		get => _selectedLane;
		set => SetProperty(ref _selectedLane, value);
	}
	public SwimMeet? SelectedMeet {
		get => _selectedMeet;
		set => SetProperty(ref _selectedMeet, value);
	}
	public Session? SelectedSession {
		get => _selectedSession;
		set => SetProperty(ref _selectedSession, value);
	}
	public ListCollectionView? SessionEventsView {
		get => _sessionEventsView;
		set => SetProperty(ref _sessionEventsView, value);
	}
	public DelegateCommand ShowRaceLogCommand => _showRaceLogCommand ??= new DelegateCommand(ShowRaceLog);

	public string? SortKey {
		get => _sortKey;
		set => SetProperty(ref _sortKey, value);
	}
	public DelegateCommand SortLanesByLaneNumberCommand => _sortLanesByLaneNumberCommand ??= new DelegateCommand(SortLanesByLaneNumber);
	public DelegateCommand SortLanesByPlaceNumberCommand => _sortLanesByPlaceNumberCommand ??= new DelegateCommand(SortLanesByPlaceNumber);
	public string Text {
		get => _text;
		set => SetProperty(ref _text, value);
	}

	/// <summary>
	/// Asks for the connection on each access. If the manager yields null, the first member call on
	/// the result throws NullReferenceException, which the calling handlers catch.
	/// </summary>
	private ISwimmingTimerClient                TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>()!;

	/// <summary>
	/// Always true, so Prism reuses this single instance on every navigation to the view instead of
	/// creating a new one.
	/// </summary>
	public bool IsNavigationTarget(NavigationContext navigationContext) => true;

	/// <summary>
	/// Undoes what OnNavigatedTo set up: the key gestures, the shared command registrations, the
	/// popup and saved-race subscriptions and the help context. A hidden view then no longer
	/// answers any of them.
	/// </summary>
	public void OnNavigatedFrom(NavigationContext navigationContext) {
		_eventAggregator.GetEvent<KeySequenceUnregistrationEvent>()
		                .Publish(_nextEventKeyBinding);
		_eventAggregator.GetEvent<KeySequenceUnregistrationEvent>()
		                .Publish(_prevEventKeyBinding);
		_eventAggregator.GetEvent<KeySequenceUnregistrationEvent>()
		                .Publish(_nextHeatKeyBinding);
		_eventAggregator.GetEvent<KeySequenceUnregistrationEvent>()
		                .Publish(_prevHeatKeyBinding);
		_eventAggregator.GetEvent<KeySequenceUnregistrationEvent>()
		                .Publish(_manualStartBinding);
		_eventAggregator.GetEvent<KeySequenceUnregistrationEvent>()
		                .Publish(_resetBinding);

		_eventAggregator.GetEvent<ClosePopupsEvent>()
		                .Unsubscribe(_closePopupsEventSubscriptionToken);
		_commandService.PrintAllRacesCommand.UnregisterCommand(PrintAllRacesCommand);
		_commandService.PrintEntireEventCommand.UnregisterCommand(PrintEntireEventCommand);
		_commandService.PrintCurrentRaceCommand.UnregisterCommand(PrintCurrentRaceCommand);
		_commandService.ChangeTextSizeCommand.UnregisterCommand(ChangeTextSizeCommand);
		_commandService.ScoreboardPostByPlaceCommand.UnregisterCommand(ScoreboardPostByPlaceCommand);
		_commandService.ScoreboardPostByLaneCommand.UnregisterCommand(ScoreboardPostByLaneCommand);
		_commandService.ChangeFalseStartCommand.UnregisterCommand(ChangeFalseStartCommand);
		_commandService.ShowRaceLogCommand.UnregisterCommand(ShowRaceLogCommand);
		_commandService.ExportToMeetMgmtFileCommand.UnregisterCommand(ExportMeetMgmtFileCommand);

		_eventAggregator.GetEvent<SavedRaceUpdatedEvent>()
		                .Unsubscribe(SavedRaceUpdated);

		_eventAggregator.GetEvent<HelpContextChangedEvent>()
		                .Publish(new HelpContextChangedEventArgs(false, HelpDictionary, "RaceDataViewModel"));
	}

	/// <summary>
	/// It is async void because Prism calls it as a plain method. Every failure is caught and
	/// logged here, because an exception escaping an async void method is raised on the
	/// synchronization context rather than returned to the caller.
	/// </summary>
	public async void OnNavigatedTo(NavigationContext navigationContext) {
		try {
			var rm = _containerProvider.Resolve<IRegionManager>();
			// Passes the navigation parameters on to the toolbar view, so it receives the same
			// values this view was given.
			rm.RequestNavigate("ToolBarRegion",
			                   new Uri("RaceDataToolBar", UriKind.Relative),
			                   NavigationCallback,
			                   navigationContext.Parameters);

			rm.RequestNavigate("QuickOptionsRegion",
			                   new Uri("RaceDataQuickOptionsView", UriKind.Relative),
			                   NavigationCallback);

			// Joins this view's commands to the shared composite commands, so toolbar and menu
			// buttons bound to CommandService reach the handlers below while the view is active.
			_commandService.ScoreboardPostByPlaceCommand.RegisterCommand(ScoreboardPostByPlaceCommand);
			_commandService.ScoreboardPostByLaneCommand.RegisterCommand(ScoreboardPostByLaneCommand);
			_commandService.PrintCurrentRaceCommand.RegisterCommand(PrintCurrentRaceCommand);
			_commandService.PrintAllRacesCommand.RegisterCommand(PrintAllRacesCommand);
			_commandService.PrintEntireEventCommand.RegisterCommand(PrintEntireEventCommand);
			_commandService.ChangeTextSizeCommand.RegisterCommand(ChangeTextSizeCommand);
			_commandService.ChangeFalseStartCommand.RegisterCommand(ChangeFalseStartCommand);
			_commandService.ShowRaceLogCommand.RegisterCommand(ShowRaceLogCommand);
			_commandService.ExportToMeetMgmtFileCommand.RegisterCommand(ExportMeetMgmtFileCommand);

			_eventAggregator.GetEvent<HelpContextChangedEvent>()
			                .Publish(new HelpContextChangedEventArgs(true, HelpDictionary, "RaceDataViewModel"));

			_eventAggregator.GetEvent<SavedRaceUpdatedEvent>()
			                .Subscribe(SavedRaceUpdated, ThreadOption.UIThread);
			_closePopupsEventSubscriptionToken = _eventAggregator.GetEvent<ClosePopupsEvent>()
			                                                     .Subscribe(ClosePopups);

			_eventAggregator.GetEvent<KeySequenceRegistrationEvent>()
			                .Publish(_nextEventKeyBinding);
			_eventAggregator.GetEvent<KeySequenceRegistrationEvent>()
			                .Publish(_prevEventKeyBinding);
			_eventAggregator.GetEvent<KeySequenceRegistrationEvent>()
			                .Publish(_nextHeatKeyBinding);
			_eventAggregator.GetEvent<KeySequenceRegistrationEvent>()
			                .Publish(_prevHeatKeyBinding);
			_eventAggregator.GetEvent<KeySequenceRegistrationEvent>()
			                .Publish(_manualStartBinding);
			_eventAggregator.GetEvent<KeySequenceRegistrationEvent>()
			                .Publish(_resetBinding);

			// Only a navigation coming from MainView reloads the meet and session. Any other
			// navigation returns to the tree and selection the view already holds.
			if ((string)navigationContext.Parameters["from"] == "MainView") {
				// Detached while the session loads, so that clearing the old selection and
				// resetting RaceDataDetailsView start no heat load and publish no selection
				// events.
				PropertyChanged -= OnPropertyChanged;

				// A null parameter becomes 0, and that value is then sent to the timer as the id.
				var meetId = (int?)navigationContext.Parameters["meet"] ?? 0;
				var sessionId = (int?)navigationContext.Parameters["session"] ?? 0;

				SelectedMeet = await TimerClient.GetSwimMeetAsync(meetId, "Sessions");

				if (SelectedMeet != null) {

					// Clears the old tree item's selection before the tree is replaced with the
					// new session's events.
					if (SelectedItem != null) {
						SelectedItem.IsSelected = false;
					}

					SelectedSession = await TimerClient.GetSessionAsync(sessionId, "Events");

					if (SelectedSession != null) {

						// Links the session back to the meet that was just loaded, so that code
						// reading Session.SwimMeet from it finds that meet.
						SelectedSession.SwimMeet = SelectedMeet;

						_eventViewModels = new ObservableCollection<SwimmingEventTreeViewModel>();
						foreach (var evt in SelectedSession.Events) {
							// Events numbered 0 get no tree item, so they can be neither navigated
							// to nor printed.
							if (evt.EventNumber != 0) {
								// The tuple hands the SwimEvent to the resolved item's constructor
								// as a typed parameter.
								var evtVm = _containerProvider.Resolve<SwimmingEventTreeViewModel>(
								                                                                   (typeof(SwimEvent),
								                                                                    evt));
								_eventViewModels.Add(evtVm);
							}
						}

						// Sorts the tree by event number regardless of the order in which the
						// session returned its events. The navigation commands do not rely on this
						// order; they look events up by number plus or minus one.
						SessionEventsView = _eventViewModels.ToListCollectionView();

						SessionEventsView.SortDescriptions.Add(new SortDescription("SwimmingEvent.EventNumber", ListSortDirection.Ascending));
					}
				}

				// Resets the details pane. Because the handler is detached at this point, no
				// RaceDataSelectedItemChangedEvent is published for this change.
				RaceDataDetailsView = RaceDataDetailsView.None;
				PropertyChanged += OnPropertyChanged;
			}
		}
		catch (Exception e) {
			_logger.LogErrorWithCallerName(e);
			// A failed load from the main view leaves the handler detached: it is attached again,
			// once, so later selections still load race details.
			PropertyChanged -= OnPropertyChanged;
			PropertyChanged += OnPropertyChanged;
		}
	}

	public int NavigationDepth => 2;

	/// <summary>
	/// Adds the version string parameter that every report built by CreateReport carries.
	/// </summary>
	private static void AddReportParameters(ReportViewerData rvData) {
		var asmFile = Assembly.GetExecutingAssembly()
		                      .Location;
		var versionInfo = FileVersionInfo.GetVersionInfo(asmFile);

		rvData.ReportParameters.Add("VersionString", $"Gen7 Swimming v{SwimmingConstants.FormattedVersion}");
	}


	/// <summary>
	/// Toggles the current heat's false start after a yes/no question. The question depends on the
	/// present state: a heat already marked asks about removing the mark, any other heat asks about
	/// setting it, and the new state is always the inverse. The quick options panel closes whatever
	/// the answer. A selected heat is then reloaded and published, so subscribers see the timer's
	/// current data.
	/// </summary>
	private async void ChangeFalseStart() {
		try {
			// Fills the question's placeholder: for event 4, heat 2, race 17 it joins those three
			// numbers with their localized labels.
			var raceInfo = $"{Properties.Resources.Event}: {HeatWrapper!.Heat.SwimEvent.EventNumber}, {Properties.Resources.Heat}: {HeatWrapper.Heat.HeatNumber}, {Properties.Resources.Race}: {HeatWrapper.Heat.RaceNumber}";
			var    question = HeatWrapper.Heat.FalseStart ? Properties.Resources.ReallyRemoveFalseStart: Properties.Resources.ReallyMarkAsFalseStart;
			var    newFalseStartState = !HeatWrapper.Heat.FalseStart;
			if (await _dialogService.ShowYesNoQuestionAsync(string.Format(question, raceInfo))) {
				await TimerClient.SetFalseStartAsync(new SetFalseStartInfo(ClientConstants.CurrentCourseId, HeatWrapper.Heat.Id, newFalseStartState));
			}

			// Runs whether or not the user confirmed.
			_commandService.ShowQuickOptionsCommand.Execute(false);

			// Re-populate the display with updated data
			if (SelectedItem is SwimmingHeatTreeViewModel heatVm) {
				await PopulateHeatData(heatVm.Heat);
			}

			_eventAggregator.GetEvent<SelectedSavedRaceChangedEvent>()
			                .Publish(HeatWrapper?.Heat);


		}
		catch (Exception e) {
			_logger.LogErrorWithCallerName(e);
		}
	}

	private void ChangeTextSize(int? obj) {
	}

	/// <summary>
	/// Handles ClosePopupsEvent; with no heat loaded it does nothing.
	/// </summary>
	private void ClosePopups() {
		HeatWrapper?.ClosePopups();
	}

	/// <summary>
	/// Opens the time editor on backup time A of a lane, and EditTimeCallback sends the confirmed
	/// value to the timer. It requires a loaded heat and a lane parameter, and has no try block of
	/// its own. The other lane editors differ only in title, TimingEventType and starting time.
	/// </summary>
	private void EditBackupA(Lane? lane) {
		var vm = new EditSplitTimeViewModel {
			Title = $"{Properties.Resources.Edit} {Properties.Resources.FinalTime} A",
				Lane = lane,
				TimingResolution = HeatWrapper!.Heat.TimingResolution,
				TypeToEdit = TimingEventType.BackupFinish,
				TimeToEdit = lane!.BackupATime
		};
		_dialogService.ShowDialogFromViewModel(vm, EditTimeCallback);
	}

	/// <summary>
	/// Backup B maps to TimingEventType.BackupFinish2.
	/// </summary>
	private void EditBackupB(Lane? lane) {
		var vm = new EditSplitTimeViewModel {
			Title = $"{Properties.Resources.Edit} {Properties.Resources.FinalTime} B",
				Lane = lane,
				TimingResolution = HeatWrapper!.Heat.TimingResolution,
				TypeToEdit = TimingEventType.BackupFinish2,
				TimeToEdit = lane!.BackupBTime
		};
		_dialogService.ShowDialogFromViewModel(vm, EditTimeCallback);
	}

	/// <summary>
	/// Backup C maps to TimingEventType.BackupFinish3.
	/// </summary>
	private void EditBackupC(Lane? lane) {
		var vm = new EditSplitTimeViewModel {
			Title = $"{Properties.Resources.Edit} {Properties.Resources.BackupTime} C",
				Lane = lane,
				TimingResolution = HeatWrapper!.Heat.TimingResolution,
				TypeToEdit = TimingEventType.BackupFinish3,
				TimeToEdit = lane!.BackupCTime
		};
		_dialogService.ShowDialogFromViewModel(vm, EditTimeCallback);
	}

	/// <summary>
	/// Edits the lane's official finish. EditTimeCallback also writes the new value to the lane
	/// before calling the timer.
	/// </summary>
	private void EditFinishTime(Lane? lane) {
		var vm = new EditSplitTimeViewModel {
			Title = $"{Properties.Resources.Edit} {Properties.Resources.FinalTime}",
				Lane = lane,
				TimingResolution = HeatWrapper!.Heat.TimingResolution,
				TypeToEdit = TimingEventType.OfficialFinish,
				TimeToEdit = lane!.OfficialFinishTime
		};
		_dialogService.ShowDialogFromViewModel(vm, EditTimeCallback);
	}

	/// <summary>
	/// Unlike the lane editors, this one awaits the dialog and handles the result itself, because a
	/// split update goes through UpdateRaceLaneSplitTimeAsync with the split's own id.
	/// </summary>
	private async void EditSplitTime(SplitTime? splitTime) {
		try {
			var vm = new EditSplitTimeViewModel {
				Title = $"{Properties.Resources.Edit} {Properties.Resources.SplitTime}",
					Lane = splitTime!.Lane,
					SplitTime = splitTime,
					TimingResolution = HeatWrapper!.Heat.TimingResolution,
					TypeToEdit = TimingEventType.OfficialFinish,
					TimeToEdit = splitTime.PadTime
			};
			vm = await _dialogService.ShowDialogFromViewModelAsync(vm);

			// A cancelled dialog leaves the split unchanged.
			if (!vm.Confirmed) return;

			// The split's PadTime changes locally first. If the timer call then fails, the error
			// is logged and the local value stays as set.
			vm.SplitTime!.PadTime = vm.TimeToEdit;

			// Sends heat id, lane id, the new time, the OfficialFinish type and the split id. A
			// confirmed dialog is expected to carry a time.
			await TimerClient.UpdateRaceLaneSplitTimeAsync(new(vm.Lane!.SwimHeatId,
			                                                   vm.Lane.Id,
			                                                   vm.TimeToEdit!.Value,
			                                                   TimingEventType.OfficialFinish,
			                                                   vm.SplitTime!.Id));

		}
		catch (Exception e) {
			_logger.LogErrorWithCallerName(e);
		}
	}

	/// <summary>
	/// Edits the lane's start reaction through the same dialog and callback as the other lane
	/// editors.
	/// </summary>
	private void EditStartReaction(Lane? lane) {
		var vm = new EditSplitTimeViewModel {
			Title = $"{Properties.Resources.Edit} {Properties.Resources.StartReaction}",
				Lane = lane,
				TimingResolution = HeatWrapper!.Heat.TimingResolution,
				TypeToEdit = TimingEventType.StartReaction,
				TimeToEdit = lane!.StartReaction
		};
		_dialogService.ShowDialogFromViewModel(vm, EditTimeCallback);
	}

	/// <summary>
	/// Handles the async result from ShowDialogFromViewModel for all edit operations.
	/// </summary>
	private async void EditTimeCallback(EditSplitTimeViewModel viewModel) {
		// A cancelled dialog sends nothing.
		if (!viewModel.Confirmed) return;

		try {
			// Optimistic local update of an edited finish time so the display reflects it immediately;
			// backup and reaction edits come back with the timer's update of the race.
			if (viewModel.TypeToEdit == TimingEventType.OfficialFinish) viewModel.Lane!.OfficialFinishTime = viewModel.TimeToEdit;
			// Sends heat id, lane id, time and TimingEventType, so this one timer call serves all
			// five lane edit kinds.
			await TimerClient.UpdateRaceLaneTimeAsync(new(viewModel.Lane.SwimHeatId, viewModel.Lane.Id, viewModel.TimeToEdit, viewModel.TypeToEdit));
		}
		catch (Exception e) {
			_logger.LogErrorWithCallerName(e);
		}
	}

	/// <summary>
	/// Writes the loaded heat to the configured meet management export path. With no heat loaded it
	/// does nothing, and export errors are only logged.
	/// </summary>
	private void ExportMeetMgmtFile() {
		if (HeatWrapper?.Heat != null) {
			try {
				MeetMgmtExportService.ExportRace(HeatWrapper.Heat, ClientSettings.Instance.MeetMgmtExportPath!, _logger);
			}
			catch (Exception e) {
				_logger.LogErrorWithCallerName(e);
			}
		}
	}

	/// <summary>
	/// Shows only LaneWrapper items whose lane is active; an item of any other type is hidden.
	/// </summary>
	private bool LaneCollectionFilter(object obj) {
		var laneWrapper = obj as LaneWrapper;
		return laneWrapper != null && laneWrapper.Lane.IsActive;
	}

	/// <summary>
	/// Starts nothing itself; it publishes ManualStartEvent with true for its subscribers.
	/// </summary>
	private void ManualStart() {
		_eventAggregator.GetEvent<ManualStartEvent>()
		                .Publish(true);
	}

	/// <summary>
	/// Serves both region navigations in OnNavigatedTo and only traces their results. The doubled
	/// braces leave a literal {0} placeholder in the message text for LogTraceWithCallerName.
	/// </summary>
	private void NavigationCallback(NavigationResult navigationResult) {
		_logger.LogTraceWithCallerName($"{{0}} {navigationResult}");
	}

	/// <summary>
	/// Selects the event numbered one higher than the selected event, or than the selected heat's
	/// event, then selects that event's heat 1 once its heats have loaded. The number must match
	/// exactly: with events 5 and 7 but no 6, the move stops at 5. With no such event, nothing
	/// changes.
	/// </summary>
	private async void NextEvent() {
		SwimmingEventTreeViewModel? selected = null;

		if (SelectedItem is SwimmingEventTreeViewModel selectedEvent) {
			var nextEvt = _eventViewModels!.FirstOrDefault(e => e.SwimmingEvent.EventNumber == selectedEvent.SwimmingEvent.EventNumber + 1);

			if (nextEvt != null) {
				SelectedItem = nextEvt;
				selected = nextEvt;
			}
		}
		else if (SelectedItem is SwimmingHeatTreeViewModel selectedHeat) {
			var nextEvt = _eventViewModels!.FirstOrDefault(e => e.SwimmingEvent.EventNumber == selectedHeat.Heat.SwimEvent.EventNumber + 1);
			if (nextEvt != null) {
				SelectedItem = nextEvt;
				selected = nextEvt;
			}
		}


		if (selected != null) {
			await Task.Run(async ()=> {
				// The wait polls every 100 ms on a pool thread until the newly selected event has
				// loaded its heats, with no timeout. It watches that event, not SelectedItem, which
				// the selection handler moves to heat 1 meanwhile.
				while (!selected.ChildrenLoaded) {
					await Task.Delay(100);
				}
			});
			// The await resumes on the UI thread that ran the command, so SelectedItem is set
			// there. By this time the selection handler may already have picked the same heat 1.
			if (selected.Children.Any()) {
				var firstHeat = selected.Children.OfType<SwimmingHeatTreeViewModel>()
				                            .FirstOrDefault(h => h.Heat.HeatNumber == 1);
				if (firstHeat != null) {
					SelectedItem = firstHeat;
				}
			}
		}
	}

	/// <summary>
	/// Acts only when a heat is selected. It finds that heat's event by number and selects the heat
	/// numbered one higher within it. At the last heat nothing changes; the move never crosses into
	/// the next event.
	/// </summary>
	private void NextHeat() {
		if (SelectedItem is not SwimmingEventTreeViewModel) {
			if (SelectedItem is SwimmingHeatTreeViewModel selectedHeat) {
				var heatVm = _eventViewModels?.FirstOrDefault(e => e.SwimmingEvent.EventNumber == selectedHeat.Heat.SwimEvent.EventNumber)
				                              ?.Children.OfType<SwimmingHeatTreeViewModel>()
				                              .FirstOrDefault(h => h.Heat.HeatNumber == selectedHeat.Heat.HeatNumber + 1);
				if (heatVm != null) {
					SelectedItem = heatVm;
				}
			}
		}
	}

	/// <summary>
	/// Reacts to selection changes. An event selection clears the details, publishes a null saved
	/// race and then moves the selection to the event's heat 1. A heat selection shows the race
	/// details, loads the heat and publishes it. Anything else clears both. Every change of
	/// RaceDataDetailsView is broadcast in turn.
	/// </summary>
	private async void OnPropertyChanged(object? sender, PropertyChangedEventArgs args) {
		try {
			switch (args.PropertyName) {
				case nameof(SelectedItem):
					if (SelectedItem is SwimmingEventTreeViewModel eventVm) {
						RaceDataDetailsView = RaceDataDetailsView.None;
						_eventAggregator.GetEvent<SelectedSavedRaceChangedEvent>()
						                .Publish(null);

						// Polls every 100 ms on a pool thread, with no timeout, until the event's
						// heats have loaded.
						await Task.Run(async () => {
							while (!eventVm.ChildrenLoaded) {
								await Task.Delay(100);
							}
						});
						if (eventVm.Children.Any()) {
							var firstHeat = eventVm.Children.OfType<SwimmingHeatTreeViewModel>()
							                   .FirstOrDefault(h => h.Heat.HeatNumber == 1);
							// Returns to the UI thread before setting SelectedItem. That
							// assignment re-enters this handler in the heat branch.
							await UiThreadAwaiter.Thread;

							if (firstHeat != null) {
								SelectedItem = firstHeat;
							}
						}
					}
					else if (SelectedItem is SwimmingHeatTreeViewModel heatVm) {
						// Set before the load, so the details pane switches first; its own change
						// is broadcast through the RaceDataDetailsView case below.
						RaceDataDetailsView = RaceDataDetailsView.Race;
						await PopulateHeatData(heatVm.Heat);
						_eventAggregator.GetEvent<SelectedSavedRaceChangedEvent>()
						                .Publish(HeatWrapper?.Heat);
					}
					else {
						RaceDataDetailsView = RaceDataDetailsView.None;
						_eventAggregator.GetEvent<SelectedSavedRaceChangedEvent>()
						                .Publish(null);
					}
					break;
				case nameof(RaceDataDetailsView):
					_eventAggregator.GetEvent<RaceDataSelectedItemChangedEvent>()
					                .Publish(RaceDataDetailsView);
					break;
			}
		}
		catch (Exception e) {
			_logger.LogErrorWithCallerName(e);
		}
	}

	/// <summary>
	/// Fills the shared HeatWrapper with a heat's data, creating the wrapper on the first call
	/// only; later heats reuse it. LaneCollection is likewise built only once, over
	/// HeatWrapper.LaneWrappers, with an ascending lane sort.
	/// </summary>
	private async Task PopulateHeatData(SwimHeat heat) {
		if (HeatWrapper == null) {
			HeatWrapper = _containerProvider.Resolve<HeatWrapper>((typeof(SwimHeat), heat));
		}
		await HeatWrapper.PopulateHeatData(heat, _teamsDictionary!, _athletesDictionary!, this);

		if (LaneCollection == null) {
			LaneCollection = new ListCollectionView(HeatWrapper.LaneWrappers);
			(LaneCollection as ListCollectionView)!.CustomSort = new LaneSortComparer("Lane", ListSortDirection.Ascending);
		}
	}

	/// <summary>
	/// Mirrors NextEvent, looking for the event numbered one lower. From event 1 nothing changes,
	/// because no tree item exists for an event 0.
	/// </summary>
	private async void PreviousEvent() {
		SwimmingEventTreeViewModel? selected = null;

		if (SelectedItem is SwimmingEventTreeViewModel selectedEvent) {
			var prevEvt = _eventViewModels!.FirstOrDefault(e => e.SwimmingEvent.EventNumber == selectedEvent.SwimmingEvent.EventNumber - 1);

			if (prevEvt != null) {
				SelectedItem = prevEvt;
				selected = prevEvt;
			}
		}
		else if (SelectedItem is SwimmingHeatTreeViewModel selectedHeat) {
			var prevEvt = _eventViewModels!.FirstOrDefault(e => e.SwimmingEvent.EventNumber == selectedHeat.Heat.SwimEvent.EventNumber - 1);
			if (prevEvt != null) {
				SelectedItem = prevEvt;
				selected = prevEvt;
			}
		}


		if (selected != null) {

			await Task.Run(async ()=> {
				while (!selected.ChildrenLoaded) {
					await Task.Delay(100);
				}
			});
			if (selected.Children.Any()) {
				var firstHeat = selected.Children.OfType<SwimmingHeatTreeViewModel>()
				                            .FirstOrDefault(h => h.Heat.HeatNumber == 1);
				if (firstHeat != null) {
					SelectedItem = firstHeat;
				}
			}
		}
	}

	/// <summary>
	/// Mirrors NextHeat. From heat 1 it looks for a heat 0 and stays put unless one exists.
	/// </summary>
	private void PreviousHeat() {
		if (SelectedItem is not SwimmingEventTreeViewModel) {
			if (SelectedItem is SwimmingHeatTreeViewModel selectedHeat) {
				var heatVm = _eventViewModels?.FirstOrDefault(e => e.SwimmingEvent.EventNumber == selectedHeat.Heat.SwimEvent.EventNumber)
				                              ?.Children.OfType<SwimmingHeatTreeViewModel>()
				                              .FirstOrDefault(h => h.Heat.HeatNumber == selectedHeat.Heat.HeatNumber - 1);
				if (heatVm != null) {
					SelectedItem = heatVm;
				}
			}
		}
	}

	/// <summary>
	/// Fetches every heat of every event in the session from the timer, with lanes, splits and
	/// event, and joins their summary rows into one report. Each fetched heat's event is linked to
	/// the selected session and meet before its rows are built. A single heat with more than ten
	/// lanes that are active and not turned off makes the whole report landscape: eight-lane heats
	/// plus one twelve-lane heat print wide.
	/// </summary>
	private async void PrintAllRaces(bool? obj) {
		try {
			var data = new List<RaceSummaryData>();
			var wideReport = false;
			// The events come from the tree, so events numbered 0 are left out of the report.
			foreach (var evt in _eventViewModels!) {
				var heats = await  TimerClient.GetSwimHeatsForEventAsync(evt.SwimmingEvent.Id,
				                                                        "Lanes.SplitTimes", "SwimEvent");
				foreach (var heat in heats) {
					heat.SwimEvent.Session = SelectedSession;
					heat.SwimEvent.Session.SwimMeet = SelectedMeet;
					data.AddRange(heat.GetRaceSummaryData());

					if (heat.Lanes.Count(l => !l.IsTurnedOff && l.IsActive) > 10) {
						wideReport = true;
					}
				}
			}

			// The title joins the meet's string form with the session's number and tag.
			var reportName = $"{SelectedMeet} - {Properties.Resources.Session} #{SelectedSession!.NumberAndTag}";
			ShowReport(data, reportName, wideReport, printAllRaces: true);
		}
		catch (Exception e) {
			_logger.LogErrorWithCallerName(e);
			await _dialogService.ShowMessageAsync("An error has occurred, check logs for more detail");
		}
	}

	/// <summary>
	/// Needs a selected heat. It fetches every heat of that heat's parent event again and prints
	/// them together. The width test counts lanes on the tree's heat objects, while the rows come
	/// from the fetched heats.
	/// </summary>
	private async void PrintEntireEvent(bool? obj) {
		if (SelectedItem is SwimmingHeatTreeViewModel heatVm) {
			try {
				var data       = new List<RaceSummaryData>();
				var wideReport = false;
				foreach (var heatTree in (heatVm.Parent as SwimmingEventTreeViewModel)!.Children.Cast<SwimmingHeatTreeViewModel>()) {
					var heat = await TimerClient.GetSwimHeatAsync(heatTree.Heat.Id, "Lanes.SplitTimes", "SwimEvent");

					data.AddRange(heat.GetRaceSummaryData());

					if (heatTree.Heat.Lanes.Count(l => !l.IsTurnedOff && l.IsActive) > 10) {
						wideReport = true;
					}
				}

				// The title uses the event number and the description and round of the heat held
				// in HeatWrapper.
				var reportName = $"{HeatWrapper!.Heat.SwimEvent.EventNumber}) {HeatWrapper.Heat.DescriptionAndRound}";
				ShowReport(data, reportName, wideReport, doPrintEvent: true);
			}
			catch (Exception e) {
				_logger.LogErrorWithCallerName(e);
			}
		}
	}

	/// <summary>
	/// With a heat selected, reports the heat held in HeatWrapper without fetching it again. An
	/// event selection only shows a message, and an empty selection shows the nothing-to-print
	/// message.
	/// </summary>
	private async void PrintSingleRace(bool? obj) {
		if (SelectedItem == null) {
			await _dialogService.ShowMessageAsync(Properties.Resources.NothingToPrint);
			return;
		}

		if (SelectedItem is SwimmingEventTreeViewModel) {
			await _dialogService.ShowMessageAsync("Event printing not supported yet");
		}
		else if (SelectedItem is SwimmingHeatTreeViewModel) {
			try {
				_commandService.ShowReportCommand.Execute(CreateRaceReport(HeatWrapper!.Heat));
			}
			catch (Exception e) {
				_logger.LogErrorWithCallerName(e);
				await _dialogService.ShowMessageAsync("An error has occurred, check logs for more detail");
			}
		}
	}

	/// <summary>
	/// Resets nothing itself; it only publishes RequestResetEvent.
	/// </summary>
	private void RequestReset() {
		_eventAggregator.GetEvent<RequestResetEvent>().Publish();
	}

	/// <summary>
	/// Reloads the shown heat when the timer reports a change to it and ignores updates to any
	/// other heat. The reload passes the heat object already held back to PopulateHeatData.
	/// </summary>
	private async void SavedRaceUpdated(SavedRaceUpdatedEventInfo info) {
		if (HeatWrapper?.Heat != null && HeatWrapper.Heat.Id == info.HeatId ) {
			try {
				await UiThreadAwaiter.Thread;
				await PopulateHeatData(HeatWrapper.Heat);
			}
			catch (Exception e) {
				_logger.LogErrorWithCallerName(e);
			}
		}
	}

	/// <summary>
	/// Posts the loaded heat to the scoreboard in lane order and confirms with a popup. With no
	/// heat loaded, the ArgumentNullException only routes control to the catch, which shows the
	/// no-heat-data message; a failing timer call shows that same message.
	/// </summary>
	private async void ScoreboardPostByLane() {
		try {
			if (HeatWrapper?.Heat == null) throw new ArgumentNullException(nameof(HeatWrapper.Heat));

			await TimerClient.PostByLaneForHeatAsync(new PostByLaneForHeatInfo(ClientConstants.CurrentCourseId, HeatWrapper.Heat.Id));
			_popupService.ShowPopup(Properties.Resources.Scoreboard, Properties.Resources.PostedByLane);
		}
		catch (Exception e) {
			await _dialogService.ShowMessageAsync(Properties.Resources.NoHeatDataFound);
			_logger.LogErrorWithCallerName(e);
		}
	}

	/// <summary>
	/// Follows the same flow as ScoreboardPostByLane but posts in place order.
	/// </summary>
	private async void ScoreboardPostByPlace() {
		try {
			if (HeatWrapper?.Heat == null) throw new ArgumentNullException(nameof(HeatWrapper.Heat));

			await TimerClient.PostByPlaceForHeatAsync(new PostByPlaceForHeatInfo(ClientConstants.CurrentCourseId, HeatWrapper.Heat.Id));
			_popupService.ShowPopup(Properties.Resources.Scoreboard, Properties.Resources.PostedByPlace);
		}
		catch (Exception e) {
			await _dialogService.ShowMessageAsync(Properties.Resources.NoHeatDataFound);
			_logger.LogErrorWithCallerName(e);
		}
	}

	/// <summary>
	/// Handles only a Theme change, telling each lane of the loaded heat to refresh its lane
	/// number; any other setting name is ignored.
	/// </summary>
	private void SettingsChanged(string settingChanged) {
		switch (settingChanged) {
			case "Theme":
				if (HeatWrapper?.Heat != null) {
					foreach (var lane in HeatWrapper.Heat.Lanes) {
						lane.RefreshLaneNumber();
					}
				}
				break;
		}
	}

	/// <summary>
	/// Downloads the selected heat's raw log from the timer as a zip into a temporary folder,
	/// extracts it, parses the first entry's lines and publishes a RaceLogViewModel for display. It
	/// starts only when a heat is selected. The outer finally deletes the zip and the whole folder
	/// whether the method succeeds, returns early or fails.
	/// </summary>
	private async void ShowRaceLog() {
		if (SelectedItem is not SwimmingHeatTreeViewModel selectedHeatVm) {
			return;
		}

		var cancelToken = new CancellationTokenSource();
		var ct          = cancelToken.Token;

		var tempPath     = Path.Combine(Path.GetTempPath(), "gen7_logs");
		// The yyyyMMddHHmm format gives twelve digits (year, month, day, hour, minute), so two
		// logs fetched in the same minute share a folder.
		var tempSubPath  = Path.Combine(tempPath, $"{DateTime.Now:yyyyMMddHHmm}");
		// The file is named by race number: race 17 gives raceLog_17.zip.
		var tempFilePath = Path.Combine(tempSubPath, $"raceLog_{selectedHeatVm.Heat.RaceNumber}.zip");

		try {
			Directory.CreateDirectory(tempSubPath);
			// Leaving this using block closes the stream before the zip is opened for extraction
			// below.
			await using (var destinationStream = File.Create(tempFilePath)) {
				var dataResult = TimerClient.GetRawLogForEventHeatAsync(
					new GetRawLogForEventHeatInfo(ClientConstants.CurrentCourseId, selectedHeatVm.Heat.RaceNumber), ct);
				if (dataResult == null) {
					await _execute.OnUIThreadAsync(() => _dialogService.ShowMessageAsync("Failed to retrieve race log from timer!"));
					return;
				}

				// Each chunk arrives as a tuple. Only its data is written, in arrival order, and
				// it is copied to an array only when it is not already one.
				await foreach (var (contentLength, packetCount, data) in dataResult.WithCancellation(ct)) {
					var bytes = (data as byte[]) ?? data.ToArray();
					await destinationStream.WriteAsync(bytes.AsMemory(0, bytes.Length), ct);
				}

				// An empty download ends here; the finally block still removes the files.
				if (destinationStream?.Length == 0) return;
			}

			var vm = _containerProvider.Resolve<RaceLogViewModel>();

			// Passing true overwrites same-named files already in the folder.
			ZipFile.ExtractToDirectory(tempFilePath, tempSubPath, true);
			using var zipArchive = ZipFile.OpenRead(tempFilePath);
			// Only the first entry is read as the log. An empty archive makes this indexer throw,
			// and the general catch below reports that.
			var       raceLogFileName     = zipArchive.Entries[0].Name;
			var       unzippedPath        = Path.Combine(tempSubPath, raceLogFileName);
			var       raceLogLineItemList = (await File.ReadAllLinesAsync(unzippedPath, ct)).Select(RaceLogLineItem.Parse).ToList();
			try {
				// RaceLogLineItem.Parse returns null for a line it cannot read; those lines are left
				// out wherever they sit in the file.
				vm.LogItems = new ObservableCollection<RaceLogLineItem>(raceLogLineItemList.Where(x => x != null));
			}
			catch (InvalidDataException) {
			}
			finally {
				// The extracted log file is deleted straight after parsing; the zip and the folder
				// are removed in the outer finally.
				File.Delete(unzippedPath);
			}

			// The log is shown with the heat held in HeatWrapper.
			vm.SwimHeat = HeatWrapper!.Heat;
			_eventAggregator.GetEvent<ShowRaceLogEvent>()
			                .Publish(vm);
		}
		catch (FileNotFoundException) {
			// A missing file shows the same failure message as any other error, but it is not
			// logged.
			await _execute.OnUIThreadAsync(() => _dialogService.ShowMessageAsync("Failed to retrieve race log from timer!"));
			return;
		}
		catch (Exception ex) {
			_logger.LogErrorWithCallerName(ex);
			await _execute.OnUIThreadAsync(() => _dialogService.ShowMessageAsync("Failed to retrieve race log from timer!"));
			return;
		}
		finally {
			File.Delete(tempFilePath);
			Directory.Delete(tempSubPath, true);
		}
	}

	/// <summary>
	/// Builds the report with CreateReport and hands it to the shared ShowReportCommand.
	/// </summary>
	private void ShowReport(IList<RaceSummaryData> data,
	                        string                 reportName,
	                        bool                   wideReport,
	                        bool                   doPrintEvent = false,
	                        bool                   printAllRaces = false) =>
		_commandService.ShowReportCommand.Execute(CreateReport(data, reportName, wideReport, doPrintEvent, printAllRaces));

	/// <summary>
	/// The report of one race, as Print current race shows it. The main and meet-management screens print the race just
	/// finished with it too.
	/// </summary>
	public static ReportViewerDataEx CreateRaceReport(SwimHeat heat) {
		var data = heat.GetRaceSummaryData()
		               .ToList();

		// The layout turns landscape from eleven lanes that are active and not turned off: ten
		// lanes print portrait, eleven print landscape.
		var wideReport = heat.Lanes.Count(l => !l.IsTurnedOff && l.IsActive) > 10;

		// For event 4, heat 2, race 17 the name is "4)", the description and round, then "Heat 2"
		// and "(Race# 17)" with localized labels.
		var reportName = $"{heat.SwimEvent.EventNumber}) {heat.DescriptionAndRound} - {Properties.Resources.Heat} {heat.HeatNumber} ({Properties.Resources.Race}# {heat.RaceNumber})";
		return CreateReport(data, reportName, wideReport);
	}

	/// <summary>
	/// Hands the report of the race finished before the last reset to show: ShowReportCommand (preview or print), or
	/// ShowReportFromAutoCommand (printed at once). Nothing before any race.
	/// </summary>
	internal static async Task PrintFinishedRaceAsync(ClientRaceController race, CompositeCommand show) {
		var heat = await race.GetFinishedRaceAsync();
		if (heat != null) {
			show.Execute(CreateRaceReport(heat));
		}
	}

	/// <summary>The race summary report of the rows, in landscape when wide, as the report commands take it.</summary>
	internal static ReportViewerDataEx CreateReport(IList<RaceSummaryData> data,
	                                                string                 reportName,
	                                                bool                   wideReport,
	                                                bool                   doPrintEvent = false,
	                                                bool                   printAllRaces = false) {
		// The rows reach the report through an ObjectDataSource, and the two flags record which
		// print command built it.
		var reportViewerData = new ReportViewerDataEx(new ObjectDataSource {
		                                                  DataSource = data
		                                              }) {
		                         ReportName = reportName,
			                         PrintAllRaces = printAllRaces,
			                         PrintEntireEvent = doPrintEvent
		                     };

		var rp       = new ReportPackager();
		// The report layouts are read as embedded resources of the entry assembly.
		var assembly = Assembly.GetEntryAssembly()!;
		var path     = Path.GetDirectoryName(assembly.Location)!;
		if (wideReport) {
			using var stream = assembly.GetManifestResourceStream("LanviTia.Gen7.Swimming.ClientWin32.Reports.RaceSummaryLandscape.trdp");
			// The cast uses "as", so a document that is not a Report leaves ReportInstance null.
			reportViewerData.ReportInstance = rp.UnpackageDocument(stream) as Report;
			reportViewerData.IsLandscape = true;
		}
		else {
			using var stream = assembly.GetManifestResourceStream("LanviTia.Gen7.Swimming.ClientWin32.Reports.RaceSummary.trdp");
			reportViewerData.ReportInstance = rp.UnpackageDocument(stream) as Report;
		}

		AddReportParameters(reportViewerData);
		return reportViewerData;
	}

	/// <summary>
	/// Toggles the lane sort. From a key ending in "Up" it sorts descending and stores LaneDown;
	/// from any other key it sorts ascending and stores LaneUp. Only the suffix is read, so PlaceUp
	/// also leads to LaneDown. Starting from LaneUp, one press gives LaneDown and a second press
	/// gives LaneUp again.
	/// </summary>
	private void SortLanesByLaneNumber() {
		var ld  = ListSortDirection.Ascending;
		var key = "LaneUp";
		if (SortKey!.EndsWith("Up", StringComparison.OrdinalIgnoreCase)) {
			ld = ListSortDirection.Descending;
			key = "LaneDown";
		}

		if (LaneCollection is ListCollectionView coll) {
			coll.CustomSort = new LaneSortComparer("Lane", ld);
		}

		SortKey = key;
	}

	/// <summary>
	/// Toggles the place sort by the same rule. Starting from the initial LaneUp, the first press
	/// sorts places descending and stores PlaceDown, and the next press gives PlaceUp ascending.
	/// </summary>
	private void SortLanesByPlaceNumber() {
		var ld  = ListSortDirection.Ascending;
		var key = "PlaceUp";
		if (SortKey!.EndsWith("Up", StringComparison.OrdinalIgnoreCase)) {
			ld = ListSortDirection.Descending;
			key = "PlaceDown";
		}

		if (LaneCollection is ListCollectionView coll) {
			coll.CustomSort = new LaneSortComparer("Place", ld);
		}

		SortKey = key;
	}

	/// <summary>
	/// Orders LaneWrapper items for ListCollectionView.CustomSort by lane number or by
	/// PlaceInHeatSortValue, in either direction. A lane numbered 0 or below is placed first in
	/// both directions, before the key is looked at.
	/// </summary>
	private class LaneSortComparer : IComparer {
		private readonly ListSortDirection _ld;
		private readonly string _sortKey;

		public LaneSortComparer(string sortKey, ListSortDirection ld) {
			_sortKey  = sortKey;
			_ld       = ld;
		}

		public int Compare(object? x, object? y) {
			var wrapperX = (LaneWrapper)x!;
			var wrapperY = (LaneWrapper)y!;
			// The x item is checked first, so when x's lane number is 0 or below it comes before y
			// whatever y holds.
			if (wrapperX.Lane.LaneNumber <= 0) {
				return -1;
			}
			if (wrapperY.Lane.LaneNumber <= 0) {
				return 1;
			}

			if (_sortKey == "Lane") {
				if (_ld == ListSortDirection.Ascending) {
					return wrapperX.Lane.LaneNumber.CompareTo(wrapperY.Lane.LaneNumber);
				}

				// The descending order swaps the operands instead of negating the comparison.
				return wrapperY.Lane.LaneNumber.CompareTo(wrapperX.Lane.LaneNumber);
			}

			if (_sortKey == "Place") {
				if (_ld == ListSortDirection.Ascending) {
					return wrapperX.Lane.PlaceInHeatSortValue.CompareTo(wrapperY.Lane.PlaceInHeatSortValue);
				}

				return wrapperY.Lane.PlaceInHeatSortValue.CompareTo(wrapperX.Lane.PlaceInHeatSortValue);
			}

			return -1;
		}
	}
}
