/*
 * Backs the session page of the settings screen by holding an editable shadow copy of the current
 * session's settings, its meet and its event sequence, kept apart from the live session object.
 * LoadSettings, registered on the command service's load command, fills that copy from the
 * settings package and from the timer client. SaveSettings, registered on the save command, hands
 * the events and meet back and writes pool and lane values into the package only while IsReset is
 * true. In between, commands and dialog callbacks edit events, record tags, record times, scoring,
 * lane mappings and lane on/off flags, while change handlers keep each event's pool unit, length,
 * start end and race options in step with the settings. Race-started and race-reset events toggle
 * IsReset, and a semicolon-separated .sch import is parsed by the static helpers at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AutoMapper;
using LanviTia.CommonData.BaseClasses;
using LanviTia.CommonData.Enums;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.BaseClasses;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Models;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Controls;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.ViewModels;
using LanviTia.WpfHelpOverlay;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Data.Commands;
using Microsoft.Extensions.Logging;
using MoreLinq;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    /// <summary>
    /// Relies on SettingsModelBase for SetProperty, EventAggregator, IsActive, IsTrackingOn and the
    /// ConfigureTracked helpers; those members are used here but defined in the base class.
    /// </summary>
    public sealed class SessionSettingsViewModel : SettingsModelBase
    {
        private readonly IContainerProvider _containerProvider;
        private readonly IMapper _courseMappingMapper;
        private readonly IDialogService _dialogService;
        private readonly IExecute _execute;
        private readonly IFileDialogService _fileDialogService;
        private readonly ILogger<SessionSettingsViewModel> _logger;
        /// <summary>
        /// Working list of the session's events and the only source behind EventSequenceView. It is
        /// cleared and refilled on load and on sequence-update events, and SaveSettings hands this
        /// same instance to the package, so whatever is in it at save time is what gets saved.
        /// </summary>
        private readonly NotifyingObservableCollection<SwimEvent> _shadowEvents;
        private readonly ITimerClientManager _timerClientManager;
        private DebouncedDelegateCommand _addSequenceItemCommand;
        private BackplaneType _backplaneType;
        private DebouncedDelegateCommand _clearSequenceCommand;
        private DebouncedDelegateCommand _defaultSequenceCommand;
        private DebouncedDelegateCommand _deleteSequenceItemCommand;
        private DebouncedDelegateCommand<TimingEventEnd?> _editLaneMappingCommand;
        private DelegateCommand<TimingEventEnd?> _editLaneMappingSerialCommand;
        private DebouncedDelegateCommand _editMeetSettingsCommand;
        private DebouncedDelegateCommand _editRecordTagsCommand;
        private DebouncedDelegateCommand _editRecordTimesCommand;
        private DebouncedDelegateCommand _editScoringCommand;
        private DebouncedDelegateCommand _editSessionSettingsCommand;
        /// <summary>
        /// Records whether OnEventSequenceUpdatedEvent is currently subscribed, so that entering
        /// settings twice does not subscribe twice and leaving does not unsubscribe a handler that
        /// was never added.
        /// </summary>
        private bool _eventSequenceUpdatedHandlerSet;
        private ICollectionView _eventSequenceView;
        private bool _exceedsInDeckLaneCount;
        private bool _exceedsOnDeckLaneCount;
        private SwimmingSettings _fallbackSettings;
        private HelpDictionary _helpDictionary;
        private DebouncedDelegateCommand _importEventSequenceCommand;
        private int _inDeckLaneCount;
        private bool _isActive;
        private bool _isReset;
        /// <summary>
        /// Set once in the constructor from the connection's backplane type; it feeds
        /// ShowSerialOnDeckMapping in LoadSettings.
        /// </summary>
        private bool _isSerial;
        private List<int> _laneCountList;
        private NotifyingObservableCollection<LaneOnOffFlag> _laneFlags;
        private DelegateCommand _moveSequenceItemDownCommand;
        private DelegateCommand _moveSequenceItemUpCommand;
        private int _onDeckLaneCount;
        private DebouncedDelegateCommand _openSetAllEventsDialogCommand;
        /// <summary>
        /// Only its flips matter, not its value; KeepSelectedEventView toggles it so every move
        /// raises a change the view can react to.
        /// </summary>
        private bool _scrollEventsNow;
        private AvailableCourse _selectedCourse;
        private CourseMapping _selectedCourseMapping;
        private SwimEvent _selectedEventSequenceItem;
        private bool _sequenceEditorEnabled;
        private DebouncedDelegateCommand<int?> _setCurrentItemDistanceCommand;
        private DelegateCommand<Gender?> _setGenderCommand;
        private DelegateCommand<EventRound?> _setRoundCommand;
        private DelegateCommand<Stroke?> _setStrokeCommand;
        private Session _shadowSession;
        private bool _showSerialOnDeckFarEnd;
        private bool _showSerialOnDeckMapping;
        private bool _showSerialOnDeckNearEnd;
        private bool _showUseChampionshipSeeding;
        private DelegateCommand _sortSequenceCommand;

        public SessionSettingsViewModel(ITimerClientManager timerClientManager,
            CommandService commandService,
            IContainerProvider containerProvider,
            IDialogService dialogService,
            IFileDialogService fileDialogService,
            IEventAggregator eventAggregator,
            ILogger<SessionSettingsViewModel> logger,
            IExecute execute,
            IMapper mapper)
            : base(eventAggregator)
        {
            _timerClientManager = timerClientManager;
            _containerProvider = containerProvider;
            _dialogService = dialogService;
            _fileDialogService = fileDialogService;
            _logger = logger;
            _execute = execute;
            _courseMappingMapper = mapper;
            // Publishes the page header and help context whenever the page becomes active, and
            // withdraws the help context when it becomes inactive.
            IsActiveChanged += OnIsActiveChanged;
            HelpDictionary = new HelpDictionary();
            // Created with an empty meet so that bindings and the Settings handlers attached below
            // have non-null Settings and SwimMeet objects before LoadSettings has run;
            // LoadSettings later copies values into these same objects rather than replacing them.
            ShadowSession = new Session { SwimMeet = new SwimMeet {} };
            // Item-level changes are routed to ShadowEventsOnItemChanged, which recomputes race
            // options when a distance changes.
            _shadowEvents = new NotifyingObservableCollection<SwimEvent>();
            _shadowEvents.ItemChanged += ShadowEventsOnItemChanged;
            // The view sorts by Order, so reordering only rewrites Order values and then refreshes
            // the view; the underlying collection order is never changed.
            EventSequenceView = new ListCollectionView(_shadowEvents);
            EventSequenceView.SortDescriptions.Add(new SortDescription(nameof(SwimEvent.Order), ListSortDirection.Ascending));

            // Turning any lane on or off re-evaluates whether the championship seeding option is
            // shown.
            LaneFlags = new NotifyingObservableCollection<LaneOnOffFlag>();
            LaneFlags.ItemChanged += LaneFlagsOnItemChanged;

            PropertyChanged += OnPropertyChanged;
            // Two handlers are attached to the same Settings object: the local one that propagates
            // changes to events and lane flags, and the base-class tracking handler.
            ShadowSession.Settings.PropertyChanged += ShadowSessionSettingsOnPropertyChanged;
            ShadowSession.Settings.PropertyChanged += OnNotifyingObjectChanged;

            // CommandService Settings
            commandService.LoadSettingsCommand.RegisterCommand(
                new DelegateCommand<SaveSettingsPackage>(LoadSettings));
            // Both handlers go into composite commands on the shared command service, so one load
            // or save command drives this page together with any other registered pages.
            commandService.SaveSettingsCommand.RegisterCommand(
                new DelegateCommand<SaveSettingsPackage>(SaveSettings));

            // Starts as 12 down to 1 for the lane-count picker; LoadSettings narrows it for the
            // harness backplane to the larger of the in-deck and on-deck lane counts.
            LaneCountList = Enumerable.Range(1, 12).OrderByDescending(i => i).ToList();
            var client = _timerClientManager.GetCurrentConnection<ITimerClient>();
            // Reads the backplane type from the connection that is current when the view model is
            // built.
            IsSerial = client.ServerInfo.BackplaneType == BackplaneType.Gen7RcuHarness;

            // All three subscriptions run on the UI thread, so their handlers may set bound
            // properties directly.
            EventAggregator.GetEvent<RaceStartedEvent>().Subscribe(RaceStarted, ThreadOption.UIThread);
            EventAggregator.GetEvent<RaceResetEvent>().Subscribe(RaceReset, ThreadOption.UIThread);
            EventAggregator.GetEvent<SettingsExitedEvent>().Subscribe(EnteringOrLeavingSettings, ThreadOption.UIThread);
        }

        #region Commands

        /// <summary>
        /// Each command is created on first access and cached in its backing field;
        /// UpdateSequenceCommands later reads several of these fields directly.
        /// </summary>
        public DebouncedDelegateCommand AddSequenceItemCommand =>
            _addSequenceItemCommand ?? (_addSequenceItemCommand =
                new DebouncedDelegateCommand(AddSequenceItem));

        public BackplaneType BackplaneType { get => _backplaneType; set => SetProperty(ref _backplaneType, value); }

        public DebouncedDelegateCommand ClearSequenceCommand =>
            _clearSequenceCommand ?? (_clearSequenceCommand =
                new DebouncedDelegateCommand(ClearSequence, CanClearSequence));

        public DebouncedDelegateCommand DefaultSequenceCommand =>
            _defaultSequenceCommand ?? (_defaultSequenceCommand =
                new DebouncedDelegateCommand(UseDefaultSequence));

        public DebouncedDelegateCommand DeleteSequenceItemCommand =>
            _deleteSequenceItemCommand ?? (_deleteSequenceItemCommand =
                new DebouncedDelegateCommand(DeleteSequenceItem, CanDeleteSequenceItem));

        /// <summary>
        /// Executes EditLaneMapping only when the requested end uses Advanced lane mapping; the end
        /// is supplied as the command parameter.
        /// </summary>
        public DebouncedDelegateCommand<TimingEventEnd?> EditLaneMappingCommand =>
            _editLaneMappingCommand ?? (_editLaneMappingCommand = new DebouncedDelegateCommand<TimingEventEnd?>(
                EditLaneMapping, CanEditLaneMapping));

        /// <summary>
        /// Shares EditLaneMapping with the non-serial command; only its CanExecute differs,
        /// checking the cable-harness mapping of the requested end instead of the normal one.
        /// </summary>
        public DelegateCommand<TimingEventEnd?> EditLaneMappingSerialCommand =>
            _editLaneMappingSerialCommand ?? (_editLaneMappingSerialCommand = new DelegateCommand<TimingEventEnd?>(
                EditLaneMapping, CanEditLaneMappingSerial));

        public DebouncedDelegateCommand EditMeetSettingsCommand =>
            _editMeetSettingsCommand ?? (_editMeetSettingsCommand =
                new DebouncedDelegateCommand(EditMeetSettings, CanEditMeetSettings));

        public DebouncedDelegateCommand EditRecordTagsCommand =>
            _editRecordTagsCommand ?? (_editRecordTagsCommand =
                new DebouncedDelegateCommand(EditRecordTags));

        public DebouncedDelegateCommand EditRecordTimesCommand =>
            _editRecordTimesCommand ?? (_editRecordTimesCommand =
                new DebouncedDelegateCommand(EditRecordTimes, CanEditRecordTimes));

        public DebouncedDelegateCommand EditScoringCommand =>
            _editScoringCommand ?? (_editScoringCommand =
                new DebouncedDelegateCommand(EditScoring));

        public DebouncedDelegateCommand EditSessionSettingsCommand =>
            _editSessionSettingsCommand ?? (_editSessionSettingsCommand =
                new DebouncedDelegateCommand(EditSessionSettings, CanEditSessionSettings));

        public ICollectionView EventSequenceView { get => _eventSequenceView; set => SetProperty(ref _eventSequenceView, value); }

        public bool ExceedsInDeckLaneCount { get => _exceedsInDeckLaneCount; set => SetProperty(ref _exceedsInDeckLaneCount, value); }

        public bool ExceedsOnDeckLaneCount { get => _exceedsOnDeckLaneCount; set => SetProperty(ref _exceedsOnDeckLaneCount, value);}

        public string HeaderInfo => Resources.Session;

        public HelpDictionary HelpDictionary { get => _helpDictionary; set => SetProperty(ref _helpDictionary, value); }

        /// <summary>
        /// Builds a new icon object on every read rather than caching one.
        /// </summary>
        public object Icon => new CustomPackIcon
        {
            Kind = CustomPackIconKind.CologradoLogoIcon, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        public DebouncedDelegateCommand ImportEventSequenceCommand =>
            _importEventSequenceCommand ?? (_importEventSequenceCommand =
                new DebouncedDelegateCommand(ImportEventSequence));

        public int InDeckLaneCount { get => _inDeckLaneCount; set => SetProperty(ref _inDeckLaneCount, value); }

        public bool IsReset { get => _isReset; set => SetProperty(ref _isReset, value); }

        public bool IsSerial { get => _isSerial; set => SetProperty(ref _isSerial, value); }

        public List<int> LaneCountList { get => _laneCountList; set => SetProperty(ref _laneCountList, value); }

        public NotifyingObservableCollection<LaneOnOffFlag> LaneFlags { get => _laneFlags;
            set => SetProperty(ref _laneFlags, value); }

        /// <summary>
        /// For eight lanes, FirstLane.Zero gives "(1 - 8)" and any other FirstLane gives "(0 - 7)";
        /// the text is re-raised whenever LanesInPool or FirstLane changes.
        /// </summary>
        public string LanesNormalText
        {
            get
            {
                int startingLane = ShadowSession.Settings.FirstLane == FirstLane.Zero ? 1 : 0;
                var endingLane = ShadowSession.Settings.FirstLane == FirstLane.Zero
                    ? ShadowSession.Settings.LanesInPool
                    : ShadowSession.Settings.LanesInPool - 1;
                return $"{Resources.Normal} ({startingLane} - {endingLane})";
            }
        }

        /// <summary>
        /// Uses the same range as LanesNormalText but lists it end first, so eight lanes with
        /// FirstLane.Zero read "(8 - 1)".
        /// </summary>
        public string LanesReversedText
        {
            get
            {
                var startingLane = ShadowSession.Settings.FirstLane == FirstLane.Zero ? 1 : 0;
                var endingLane = ShadowSession.Settings.FirstLane == FirstLane.Zero
                    ? ShadowSession.Settings.LanesInPool
                    : ShadowSession.Settings.LanesInPool - 1;
                return $"{Resources.Reversed} ({endingLane} - {startingLane})";
            }
        }

        public DelegateCommand MoveSequenceItemDownCommand =>
            _moveSequenceItemDownCommand ?? (_moveSequenceItemDownCommand =
                new DelegateCommand(MoveSequenceItemDown, CanMoveSequenceItemDown));

        public DelegateCommand MoveSequenceItemUpCommand =>
            _moveSequenceItemUpCommand ?? (_moveSequenceItemUpCommand =
                new DelegateCommand(MoveSequenceItemUp, CanMoveSequenceItemUp));

        public int OnDeckLaneCount { get => _onDeckLaneCount; set => SetProperty(ref _onDeckLaneCount, value);}

        public DebouncedDelegateCommand OpenSetAllEventsDialogCommand =>
            _openSetAllEventsDialogCommand ?? (_openSetAllEventsDialogCommand =
                new DebouncedDelegateCommand(ExecuteOpenSetAllEventsDialogCommand));

        public bool ScrollEventsNow { get => _scrollEventsNow; set => SetProperty(ref _scrollEventsNow, value); }

        public AvailableCourse SelectedCourse { get => _selectedCourse; set => SetProperty(ref _selectedCourse, value); }

        public CourseMapping SelectedCourseMapping { get => _selectedCourseMapping; set => SetProperty(ref _selectedCourseMapping, value); }

        /// <summary>
        /// Custom setter so the selected event's own PropertyChanged handler moves with the
        /// selection: the old item is detached before the new one is attached, which stops earlier
        /// selections from still reacting to distance changes.
        /// </summary>
        public SwimEvent SelectedEventSequenceItem
        {
            get => _selectedEventSequenceItem;
            set
            {
                // Reselecting the same instance returns early, so handlers are not attached twice
                // and no change notification is raised.
                if (ReferenceEquals(value, _selectedEventSequenceItem)) return;

                if (_selectedEventSequenceItem != null)
                {
                    _selectedEventSequenceItem.PropertyChanged -= SelectedEventSequenceItemOnPropertyChanged;
                }

                _selectedEventSequenceItem = value;

                if (_selectedEventSequenceItem != null)
                {
                    _selectedEventSequenceItem.PropertyChanged += SelectedEventSequenceItemOnPropertyChanged;

                    // Snapshots every event's RecordTimes collection with ToArray before passing
                    // each one, and then the event list itself, to the base class's
                    // ConfigureTrackedCollection; record times added since load are included this
                    // way.
                    _shadowEvents.Select(x => x.RecordTimes).ToArray().ForEach(ConfigureTrackedCollection);

                    ConfigureTrackedCollection(_shadowEvents);
                }

                // Raised manually because SetProperty is bypassed; OnPropertyChanged reacts to
                // this name by refreshing the sequence commands.
                RaisePropertyChanged(nameof(SelectedEventSequenceItem));
            }
        }

        public bool SequenceEditorEnabled { get => _sequenceEditorEnabled; set => SetProperty(ref _sequenceEditorEnabled, value); }

        public DebouncedDelegateCommand<int?> SetCurrentItemDistanceCommand =>
            _setCurrentItemDistanceCommand ?? (_setCurrentItemDistanceCommand =
                new DebouncedDelegateCommand<int?>(SetCurrentItemDistance, CanSetCurrentItemDistance));

        public DelegateCommand<Gender?> SetGenderCommand => _setGenderCommand ?? (_setGenderCommand = new DelegateCommand<Gender?>(SetGender));

        public DelegateCommand<EventRound?> SetRoundCommand => _setRoundCommand ?? (_setRoundCommand = new DelegateCommand<EventRound?>(SetRound));

        public DelegateCommand<Stroke?> SetStrokeCommand => _setStrokeCommand ?? (_setStrokeCommand = new DelegateCommand<Stroke?>(SetStroke));

        public Session ShadowSession { get => _shadowSession; set => SetProperty(ref _shadowSession, value); }

        public bool ShowSerialOnDeckFarEnd { get => _showSerialOnDeckFarEnd; set => SetProperty(ref _showSerialOnDeckFarEnd, value); }

        public bool ShowSerialOnDeckMapping { get => _showSerialOnDeckMapping;
            set => SetProperty(ref _showSerialOnDeckMapping, value); }

        public bool ShowSerialOnDeckNearEnd { get => _showSerialOnDeckNearEnd; set => SetProperty(ref _showSerialOnDeckNearEnd, value); }

        public bool ShowUseChampionshipSeeding
        {
            get => _showUseChampionshipSeeding; set => SetProperty(ref _showUseChampionshipSeeding, value);
        }

        public DelegateCommand SortSequenceCommand => _sortSequenceCommand ?? (_sortSequenceCommand = new DelegateCommand(SortSequence, CanSortSequence));

        #endregion

        /// <summary>
        /// Fetches the current connection on every access instead of caching it, so calls always go
        /// to whichever connection the manager holds at that moment.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        /// <summary>
        /// Adds a new event at the end of the sequence and selects it, which enables the editor and
        /// the item-specific commands.
        /// </summary>
        private void AddSequenceItem()
        {
            var swimEvent = new SwimEvent();

            if (_shadowEvents.Any())
            {
                // EventNumber and Order each continue from their own maximum: events numbered 4
                // and 7 with orders 1 and 2 give a new event number 8 and order 3.
                swimEvent.EventNumber = _shadowEvents.Max(e => e.EventNumber) + 1;
                swimEvent.Order = _shadowEvents.Max(e => e.Order) + 1;
            }
            else
            {
                swimEvent.EventNumber = 1;
                swimEvent.Order = 1;
            }

            // The new event defaults to 100 and takes pool unit and length from the shadow
            // settings.
            swimEvent.Distance = 100;
            swimEvent.PoolUnit = ShadowSession.Settings.PoolUnit;
            swimEvent.PoolLength = ShadowSession.Settings.PoolLength;
            // EvenLengthCount is read only after distance, unit and length are assigned; its
            // result picks the even- or odd-length start end from settings.
            swimEvent.StartEnd = swimEvent.EvenLengthCount
                ? ShadowSession.Settings.EvenLengthRaceStartEnd
                : ShadowSession.Settings.OddLengthRaceStartEnd;
            // Race options come from the settings' far-end defaults applied to this event,
            // computed after StartEnd is known.
            swimEvent.RaceOptions = SwimEvent.FarEndSplitOn(swimEvent, ShadowSession.Settings);

            _shadowEvents.Add(swimEvent);
            SelectedEventSequenceItem = swimEvent;
            UpdateSequenceCommands();
        }

        private bool CanClearSequence()
        {
            return _shadowEvents.Any();
        }

        private bool CanDeleteSequenceItem()
        {
            return SelectedEventSequenceItem != null;
        }

        /// <summary>
        /// Only an end whose normal mapping is Advanced can be edited; a null or any other end
        /// yields false.
        /// </summary>
        private bool CanEditLaneMapping(TimingEventEnd? end)
        {
            return end switch
            {
                TimingEventEnd.NearEnd => ShadowSession.Settings.NearEndLaneMapping == LaneMapping.Advanced,
                TimingEventEnd.FarEnd => ShadowSession.Settings.FarEndLaneMapping == LaneMapping.Advanced,
                _ => false
            };
        }

        private bool CanEditLaneMappingSerial(TimingEventEnd? end)
        {
            return end switch
            {
                TimingEventEnd.NearEnd => ShadowSession.Settings.NearEndCableHarnessLaneMapping ==
                                          LaneMapping.Advanced,
                TimingEventEnd.FarEnd => ShadowSession.Settings.FarEndCableHarnessLaneMapping ==
                                         LaneMapping.Advanced,
                _ => false
            };
        }

        /// <summary>
        /// Meet and session details can be edited only while the race is reset; the IsReset branch
        /// of OnPropertyChanged re-raises this check.
        /// </summary>
        private bool CanEditMeetSettings()
        {
            return IsReset;
        }

        private bool CanEditRecordTimes()
        {
            return SelectedEventSequenceItem != null;
        }

        private bool CanEditSessionSettings()
        {
            return IsReset;
        }

        /// <summary>
        /// True only when something is selected and it does not already hold the highest Order;
        /// with no events or no selection it is false.
        /// </summary>
        private bool CanMoveSequenceItemDown()
        {
            if (_shadowEvents != null &&
                _shadowEvents.Any() &&
                SelectedEventSequenceItem != null)
            {
                return SelectedEventSequenceItem.Order != _shadowEvents.Max(e => e.Order);
            }

            return false;
        }

        /// <summary>
        /// Mirrors CanMoveSequenceItemDown against the lowest Order, so the first event in the
        /// sequence cannot move up.
        /// </summary>
        private bool CanMoveSequenceItemUp()
        {
            if (_shadowEvents != null &&
                _shadowEvents.Any() &&
                SelectedEventSequenceItem != null)
            {
                return SelectedEventSequenceItem.Order != _shadowEvents.Min(e => e.Order);
            }

            return false;
        }

        private bool CanSetCurrentItemDistance(int? distance)
        {
            return SelectedEventSequenceItem != null;
        }

        private bool CanSortSequence()
        {
            return _shadowEvents.Any();
        }

        /// <summary>
        /// Only asks for confirmation; the actual clearing happens in ClearSequenceCallback, which
        /// ParseSchFile also calls directly to empty the list before an import.
        /// </summary>
        private void ClearSequence()
        {
            _dialogService.ShowYesNoQuestionWithCallback(Resources.ConfirmClearEventSequence, ClearSequenceCallback);
        }

        /// <summary>
        /// A declined confirmation leaves the sequence untouched; the selection is not reset here.
        /// </summary>
        private void ClearSequenceCallback(bool confirmed)
        {
            if (confirmed)
            {
                _shadowEvents.Clear();
                UpdateSequenceCommands();
            }
        }

        /// <summary>
        /// Appends or replaces events from the chosen default sequence after the user confirms the
        /// default-sequence dialog.
        /// </summary>
        private void DefaultSequenceCallback(DefaultSequenceViewModel defaultSequenceViewModel)
        {
            if (!defaultSequenceViewModel.Confirmed)
            {
                return;
            }

            var eventNumber = 1;
            var newOrder = 1;
            if (defaultSequenceViewModel.Overwrite)
            {
                _shadowEvents.Clear();
            }
            else
            {
                // Max throws on an empty list, so append mode relies on UseDefaultSequence only
                // offering it when events already exist; with events ordered up to 12 the first
                // appended event gets order 13.
                eventNumber = _shadowEvents.Max(evt => evt.EventNumber) + 1;
                newOrder = _shadowEvents.Max(evt => evt.Order) + 1;
            }

            // The junior-varsity variant is used only when both the include flag and the by-event
            // flag are set; otherwise the plain sequence items are copied.
            var source = (defaultSequenceViewModel.IncludeJuniorVarsity && defaultSequenceViewModel.JvByEvent)
                ? defaultSequenceViewModel.SelectedSequence.GetSequenceWithJvEvents()
                : defaultSequenceViewModel.SelectedSequence.SequenceItems;
            foreach (var item in source)
            {
                var swimEvent = item.AsSwimEvent();
                // Pool settings are assigned before EvenLengthCount is read, and then the start
                // end is chosen from the matching settings field.
                swimEvent.PoolUnit = ShadowSession.Settings.PoolUnit;
                swimEvent.PoolLength = ShadowSession.Settings.PoolLength;
                swimEvent.StartEnd = swimEvent.EvenLengthCount
                    ? ShadowSession.Settings.EvenLengthRaceStartEnd
                    : ShadowSession.Settings.OddLengthRaceStartEnd;
                // Numbers and orders are post-incremented, so consecutive items get 1, 2, 3 in
                // overwrite mode or continue from the existing maxima in append mode.
                swimEvent.EventNumber = eventNumber++;
                swimEvent.Order = newOrder++;
                _shadowEvents.Add(swimEvent);
            }
            UpdateSequenceCommands();
        }

        /// <summary>
        /// Deletes the selected event after confirmation, refusing when the server already holds
        /// heats for it.
        /// </summary>
        private async void DeleteSequenceItem()
        {
            try
            {
                // Don't prompt if the event doesn't exist in the database
                if (SelectedEventSequenceItem.Id != 0)
                {
                    // Only saved events are checked; any heat at all blocks the deletion with a
                    // message and no question is asked.
                    var heats = await TimerClient.GetSwimHeatsForEventAsync(SelectedEventSequenceItem.Id);
                    if (heats.Any())
                    {
                        await _dialogService.ShowMessageAsync(Resources.CannotDeleteEventWithData);
                        return;
                    }
                }

                if (!await _dialogService.ShowYesNoQuestionAsync(string.Format(Resources.ReallyDeleteEvent, SelectedEventSequenceItem.EventDescriptionAndRound)))
                {
                    return;
                }

                // Removal is dispatched to the UI thread because this async method may resume
                // elsewhere; clearing the selection afterwards detaches the item's change handler.
                _execute.OnUIThread(() => _shadowEvents.Remove(SelectedEventSequenceItem));
                SelectedEventSequenceItem = null;
            }
            catch (Exception e)
            {
                // Failures from the server calls or dialogs are logged, not rethrown, because an
                // async void method has no caller to receive them.
                _logger.LogErrorWithCallerName(e,"{0}|");
            }
            finally
            {
                // Runs on every exit path, including a refused or declined delete, so command
                // states always match the current selection.
                UpdateSequenceCommands();
            }
        }

        /// <summary>
        /// Opens the lane-mapping editor for one end, seeding its starting lane and direction from
        /// that end's existing advanced mapping; both the normal and the serial commands run this
        /// method.
        /// </summary>
        private void EditLaneMapping(TimingEventEnd? end)
        {
            if (end == null) return;

            var vm = new EditLaneMappingsViewModel();
            vm.End = end.Value;

            ReadOnlyDictionary<int, int?> lanes = null;
            switch (end)
            {
                case TimingEventEnd.NearEnd:
                    lanes = ShadowSession.Settings.NearEndAdvancedLaneMapping;
                    break;
                case TimingEventEnd.FarEnd:
                    lanes = ShadowSession.Settings.FarEndAdvancedLaneMapping;
                    break;
            }

            if (lanes != null && lanes.Any())
            {
                vm.LanesInPool = ShadowSession.Settings.LanesInPool;
                // Takes the first entry whose displayed lane has a value; with {1:null, 2:8, 3:7}
                // the starting lane is 2, and 7 − 8 = −1 makes the direction ReversedAdvanced.
                var firstRealLane = lanes.FirstOrDefault(x => x.Value.HasValue);
                vm.StartingLane = firstRealLane.Key;
                var followingLane = lanes.FirstOrDefault(x => x.Key == firstRealLane.Key + 1);
                // If the following key is missing, FirstOrDefault returns a default pair with a
                // null value, so the direction falls back to NormalAdvanced.
                if (followingLane.Value.HasValue && firstRealLane.Value.HasValue)
                {
                    var diff = followingLane.Value.Value - firstRealLane.Value.Value;
                    vm.Direction = diff < 0 ? LaneMapping.ReversedAdvanced : LaneMapping.NormalAdvanced;
                }
                else
                {
                    vm.Direction = LaneMapping.NormalAdvanced;
                }
            }
            else
            {
                // With no stored mapping, the dialog starts at lane 1 in normal order across all
                // lanes in the pool.
                vm.LanesInPool = ShadowSession.Settings.LanesInPool;
                vm.StartingLane = 1;
                vm.Direction = LaneMapping.NormalAdvanced;
            }

            // Lanes are assigned from the seeded starting lane and direction before the dialog is
            // shown, so it opens pre-filled.
            vm.AssignLanes();

            // Non-blocking dialog; the result arrives in EditLaneMappingCallback, which uses
            // vm.End to decide which mapping to replace.
            _dialogService.ShowDialogFromViewModel(vm, EditLaneMappingCallback, false);
        }

        private void EditLaneMappingCallback(EditLaneMappingsViewModel vm)
        {
            if (vm.Confirmed)
            {
                _logger.LogDebug("Mappings Changed");
                // Keys are physical lane numbers and values are displayed lane numbers, which may
                // be null; a new read-only dictionary replaces the old mapping, so the settings'
                // change notification can fire.
                var dict =  vm.Mappings.ToDictionary(m => m.LaneNumber, m => m.DisplayedLaneNumber);
                switch (vm.End)
                {
                    case TimingEventEnd.NearEnd:
                        ShadowSession.Settings.NearEndAdvancedLaneMapping = new ReadOnlyDictionary<int, int?>(dict);
                        break;
                    case TimingEventEnd.FarEnd:
                        ShadowSession.Settings.FarEndAdvancedLaneMapping = new ReadOnlyDictionary<int, int?>(dict);
                        break;
                }
            }
        }

        /// <summary>
        /// Edits the meet's details through the create-or-select meet dialog, writes them to the
        /// server and then mirrors them into the shadow meet.
        /// </summary>
        private async void EditMeetSettings()
        {
            try
            {
                // The session registered under the current-session key supplies the id, and the
                // meet is re-fetched from the server so the update starts from the stored meet
                // rather than the shadow copy.
                var id = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id;
                var sessionViewModel = _containerProvider.Resolve<CreateOrSelectSessionViewModel>();
                Session session = await TimerClient.GetSessionAsync(id, nameof(Session.SwimMeet));
                var currentMeet = session.SwimMeet;
                // The dialog is pre-filled from the shadow meet, with IsArchived defaulting to
                // false and GoverningBody to Other when the shadow meet is missing.
                var createOrEditViewModel = new CreateOrSelectMeetViewModel(sessionViewModel, _dialogService)
                {
                    IsEditing = true,
                    ExitInsteadOfCancel = false,
                    NewMeetName = ShadowSession?.SwimMeet?.Title,
                    StartDate = ShadowSession?.SwimMeet?.StartDate,
                    EndDate = ShadowSession?.SwimMeet?.EndDate,
                    IsArchived = ShadowSession?.SwimMeet?.IsArchived ?? false,
                    GoverningBody = ShadowSession?.SwimMeet?.GoverningBody ?? GoverningBody.Other
                };

                createOrEditViewModel = await _dialogService
                    .ShowDialogFromViewModelAsync(createOrEditViewModel);
                if (!createOrEditViewModel.Confirmed)
                {
                    return;
                }

                // Edited values are applied to the fetched meet, which is then sent along with the
                // current course id.
                currentMeet.Title = createOrEditViewModel.NewMeetName;
                currentMeet.StartDate = createOrEditViewModel.StartDate;
                currentMeet.EndDate = createOrEditViewModel.EndDate;
                currentMeet.GoverningBody = createOrEditViewModel.GoverningBody;
                currentMeet.IsArchived = createOrEditViewModel.IsArchived;

                await TimerClient.UpdateSwimMeetAsync(new UpdateSwimMeetInfo(ClientConstants.CurrentCourseId, currentMeet));
                // The shadow copy is updated only after the server call returns without throwing,
                // and only when the shadow meet exists.
                if (ShadowSession?.SwimMeet == null)
                {
                    return;
                }
                
                ShadowSession.SwimMeet.Title = currentMeet.Title;
                ShadowSession.SwimMeet.IsArchived = currentMeet.IsArchived;
                ShadowSession.SwimMeet.StartDate = currentMeet.StartDate;
                ShadowSession.SwimMeet.EndDate = currentMeet.EndDate;
                ShadowSession.SwimMeet.GoverningBody = currentMeet.GoverningBody;
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e,"{0}|");
            }
        }

        /// <summary>
        /// Edits the meet's record tags, saves them to the server, then syncs the shadow meet's
        /// tags and renames matching record times across all events.
        /// </summary>
        private async void EditRecordTags()
        {
            // The same dialog type that EditRecordTimes uses, opened here with true as its second
            // argument instead of false; rows start with OriginalCode equal to Code so renames can
            // be traced afterwards.
            var vm = new EditRecordTimesViewModel(ShadowSession.Settings.TimingResolution, true);
            foreach (var tag in ShadowSession.SwimMeet.RecordTags)
            {
                vm.RecordTimes.Add(new RecordTime
                {
                    Code = tag.Code,
                    OriginalCode = tag.Code,
                    IsTimeStandard = tag.IsTimeStandard,
                    UsedForScoreboard = tag.UsedForScoreboard,
                    Order = tag.Order
                });
            }

            // Awaited modal dialog; nothing changes unless it comes back confirmed.
            await _dialogService.ShowDialogFromViewModelAsync(vm);

            if (!vm.Confirmed)
            {
                return;
            }

            try
            {
                // The dialog rows are converted to tags whose OriginalCode is the new code, so the
                // server receives the edited codes.
                var vmTags = vm.RecordTimes.Select(tag => new RecordTag()
                {
                    Code = tag.Code,
                    OriginalCode = tag.Code,
                    IsTimeStandard = tag.IsTimeStandard,
                    Order = tag.Order,
                    UsedForScoreboard = tag.UsedForScoreboard
                }).ToList();

                await TimerClient.UpdateRecordTagsAsync(new UpdateRecordTagsInfo(
                    ShadowSession.SwimMeet.Id,vmTags));

                // Add new tags
                foreach (var tag in vmTags.Where(tag => !ShadowSession.SwimMeet.RecordTags.Contains(tag)))
                {
                    // Membership is decided by RecordTag's own equality through Contains, for both
                    // the additions here and the removals below.
                    ShadowSession.SwimMeet.RecordTags.Add(tag);
                }

                // Remove deleted tags
                foreach (var tag in ShadowSession.SwimMeet.RecordTags.ToList()
                             .Where(tag => !vmTags.Contains(tag)))
                {
                    ShadowSession.SwimMeet.RecordTags.Remove(tag);
                }

                // Matches each record time to the dialog row whose OriginalCode equals the
                // record's current code, so if a tag is renamed from A to B, every record coded A
                // takes code B plus the tag's flags and order.
                foreach (var record in _shadowEvents.SelectMany(evt => evt.RecordTimes))
                {
                    var tag = vm.RecordTimes.FirstOrDefault(tag =>
                        tag.OriginalCode == record.Code);
                    if (tag != null)
                    {
                        record.Code = tag.Code;
                        record.OriginalCode = tag.Code;
                        record.IsTimeStandard = tag.IsTimeStandard;
                        record.UsedForScoreboard = tag.UsedForScoreboard;
                        record.Order = tag.Order;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e,"{0}|");
            }
        }

        /// <summary>
        /// Opens the record-time editor for the selected event, listing its existing record times
        /// and an empty row for every meet tag it lacks.
        /// </summary>
        private async void EditRecordTimes()
        {
            // Without any tags there is nothing to attach times to, so a message is shown and the
            // tag editor opens instead.
            if (ShadowSession.SwimMeet.RecordTags.Any())
            {
                var vm = new EditRecordTimesViewModel(ShadowSession.Settings.TimingResolution, false)
                {
                    SwimEvent = SelectedEventSequenceItem
                };
                foreach (var rec in SelectedEventSequenceItem.RecordTimes)
                {
                    // Existing records are copied, not shared; a record whose code matches no
                    // current meet tag is still listed but marked Hidden.
                    vm.RecordTimes.Add(new RecordTime()
                    {
                        Code = rec.Code,
                        OriginalCode = rec.Code,
                        Time = rec.Time,
                        Id = rec.Id,
                        UsedForScoreboard = rec.UsedForScoreboard,
                        IsTimeStandard = rec.IsTimeStandard,
                        Order = rec.Order,
                        Hidden = ShadowSession.SwimMeet.RecordTags.All(t => t.Code != rec.Code)
                    });
                }

                // Tags with no record on this event get a row with no time;
                // EditRecordTimesCallback adds them only if a time is entered.
                foreach (var tag in ShadowSession.SwimMeet.RecordTags.Where(t => vm.RecordTimes.All(x => x.Code != t.Code)))
                {
                    vm.RecordTimes.Add(new RecordTime()
                    {
                        Code = tag.Code,
                        OriginalCode = tag.Code,
                        UsedForScoreboard = tag.UsedForScoreboard,
                        IsTimeStandard = tag.IsTimeStandard,
                        Order = tag.Order,
                        Hidden = false
                    });
                }

                // Non-blocking dialog; EditRecordTimesCallback applies the result to
                // SelectedEventSequenceItem, so the selection must not change while the dialog is
                // open.
                _dialogService.ShowDialogFromViewModel(vm, EditRecordTimesCallback, false);
            }
            else
            {
                await _dialogService.ShowMessageAsync(Resources.NoRecordTagsDefined);
                EditRecordTags();
            }
        }

        /// <summary>
        /// Reconciles the selected event's record times with the dialog in three passes: add new
        /// codes that have a time, drop codes absent from the dialog, then update or drop the rest
        /// by whether a time was entered.
        /// </summary>
        private void EditRecordTimesCallback(EditRecordTimesViewModel editRecordTimesViewModel)
        {
            if (!editRecordTimesViewModel.Confirmed)
            {
                return;
            }

            // Adds the dialog's own RecordTime objects, not copies; only codes the event does not
            // yet have and that carry a time are added.
            foreach (var vmRecordTime in editRecordTimesViewModel.RecordTimes.ToList()
                         .Where(vmRecordTime => SelectedEventSequenceItem.RecordTimes.FirstOrDefault(time => time.Code == vmRecordTime.Code) == null && vmRecordTime.Time.HasValue))
            {
                SelectedEventSequenceItem.RecordTimes.Add(vmRecordTime);
            }

            foreach (var tag in SelectedEventSequenceItem.RecordTimes.ToList().Where(tag =>
                         editRecordTimesViewModel.RecordTimes.FirstOrDefault(vmRecordTime => vmRecordTime.Code == tag.Code) == null))
            {
                // Remove record times that exist in SelectedEvent but do not exist in EditRecordTimesViewModel
                SelectedEventSequenceItem.RecordTimes.Remove(tag);
            }

            // This pass also reaches the rows just added, which then match themselves by code; an
            // entry whose time was cleared in the dialog is removed here.
            foreach (var record in SelectedEventSequenceItem.RecordTimes.ToList())
            {
                var tag = editRecordTimesViewModel.RecordTimes.FirstOrDefault(tag =>
                    tag.Code == record.Code);
                if (tag != null)
                {
                    if (!tag.Time.HasValue)
                    {
                        // Remove record times that exist in SelectedEvent but have no time in EditRecordTimesViewModel
                        SelectedEventSequenceItem.RecordTimes.Remove(record);
                    }
                    else
                    {
                        // Update existing record times in SelectedEvent with values from EditRecordTimesViewModel 
                        record.Code = tag.Code;
                        record.Time = tag.Time;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the scoring editor sized to the longer of the individual and relay point lists,
        /// then fills the place rows from each list.
        /// </summary>
        private void EditScoring()
        {
            var vm = new EditScoringViewModel();
            // With eight individual places and six relay places ScoreThrough is 8; relay values
            // for places 7 and 8 are left as the dialog's defaults.
            var defined = Math.Max(
                ShadowSession.SwimMeet.IndividualPoints.Count,
                ShadowSession.SwimMeet.RelayPoints.Count);
            vm.ScoreThrough = defined;
            // ScoreThrough is set before executing the command so the PlacePoints rows exist when
            // the loops index into them.
            vm.SetScoreThroughCommand.Execute();
            for (var index = 0; index < ShadowSession.SwimMeet.IndividualPoints.Count; index++)
            {
                vm.PlacePoints[index].IndividualPoints = ShadowSession.SwimMeet.IndividualPoints[index];
            }

            for (var index = 0; index < ShadowSession.SwimMeet.RelayPoints.Count; index++)
            {
                vm.PlacePoints[index].RelayPoints = ShadowSession.SwimMeet.RelayPoints[index];
            }

            _dialogService.ShowDialogFromViewModel(vm, EditScoringCallback, false);
        }

        /// <summary>
        /// Both lists are rebuilt from every dialog row, so after saving, the individual and relay
        /// lists have the same length.
        /// </summary>
        private void EditScoringCallback(EditScoringViewModel vm)
        {
            if (vm.Confirmed)
            {
                var individual = vm.PlacePoints.Select(x => x.IndividualPoints).ToList();
                var relay = vm.PlacePoints.Select(x => x.RelayPoints).ToList();

                ShadowSession.SwimMeet.IndividualPoints = individual;
                ShadowSession.SwimMeet.RelayPoints = relay;
            }
        }

        /// <summary>
        /// Edits session number, start time and tag through the create-or-select session dialog,
        /// saves them to the server, then mirrors them into the shadow session.
        /// </summary>
        private async void EditSessionSettings()
        {
            try
            {
                var id = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id;
                Session currentSession = await TimerClient.GetSessionAsync(id, nameof(Session.SwimMeet));
                var sessionViewModel = _containerProvider.Resolve<CreateOrSelectSessionViewModel>();
                sessionViewModel.IsEditing = true;
                // The dialog opens in edit mode with the serial option off and pool length and
                // unit hidden, so only session fields can change here.
                sessionViewModel.IsSerial = false;
                sessionViewModel.ShowPoolLengthAndUnit = false;
                sessionViewModel.SessionNumber = ShadowSession?.SessionNumber;
                sessionViewModel.SessionStartDateTime = ShadowSession?.StartTime;
                sessionViewModel.MeetStartDate = ShadowSession?.SwimMeet?.StartDate;
                sessionViewModel.MeetEndDate = ShadowSession?.SwimMeet?.EndDate;
                sessionViewModel.SessionTag = ShadowSession?.Tag;
                sessionViewModel.ShowCancelButton = true;

                sessionViewModel = await _dialogService.ShowDialogFromViewModelAsync(sessionViewModel);
                if (!sessionViewModel.Confirmed)
                {
                    return;
                }

                // A cleared session number is stored as 1.
                currentSession.SessionNumber = sessionViewModel.SessionNumber ?? 1;
                currentSession.StartTime = sessionViewModel.SessionStartDateTime;
                currentSession.Tag = sessionViewModel.SessionTag;

                await TimerClient.UpdateSessionAsync(new UpdateSessionInfo(currentSession));
                
                // The shadow session is updated only when it and its meet exist.
                if (ShadowSession?.SwimMeet == null)
                {
                    return;
                }
                ShadowSession.SessionNumber = currentSession.SessionNumber;
                ShadowSession.StartTime = currentSession.StartTime;
                ShadowSession.Tag = currentSession.Tag;
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e,"{0}|");
            }
        }

        /// <summary>
        /// Handles the settings-exited event, where true means leaving, and adds or removes the
        /// event-sequence-updated subscription so outside sequence changes reload the list only
        /// while settings are open.
        /// </summary>
        private void EnteringOrLeavingSettings(bool leaving)
        {
            if (leaving) // exiting settings
            {
                // Leaving also withdraws this page's help context.
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
                    new HelpContextChangedEventArgs(false, HelpDictionary, nameof(SessionSettingsViewModel)));

                if (_eventSequenceUpdatedHandlerSet)
                {
                    EventAggregator.GetEvent<EventSequenceUpdatedEvent>().Unsubscribe(OnEventSequenceUpdatedEvent);
                }
                _eventSequenceUpdatedHandlerSet = false;
            }
            else // entering settings
            {
                if (!_eventSequenceUpdatedHandlerSet)
                {
                    EventAggregator.GetEvent<EventSequenceUpdatedEvent>().Subscribe(OnEventSequenceUpdatedEvent, ThreadOption.UIThread);
                }
                _eventSequenceUpdatedHandlerSet = true;
            }
        }

        /// <summary>
        /// Passes the same _shadowEvents instance to the set-all dialog, so any change it makes is
        /// applied to the working sequence directly and there is no callback.
        /// </summary>
        private async void ExecuteOpenSetAllEventsDialogCommand()
        {
            var vm = new SetAllEventsViewModel(ShadowSession.Settings.PoolUnit)
            {
                Events = _shadowEvents,
                Title = Resources.SetAllEventsTitle
            };
            await _dialogService.ShowDialogFromViewModelAsync(vm);
        }

        /// <summary>
        /// Imports an .sch event sequence file, asking first when events already exist.
        /// </summary>
        private async void ImportEventSequence()
        {
            if (_shadowEvents.Any())
            {
                // A false answer stops the import; otherwise the file dialog opens, and
                // ParseSchFile clears the current list before adding the imported events.
                var result = await _dialogService.ShowQuestionWithAnswersAsync(
                    Resources.OverwriteEventSequence, Resources.OverwriteExistingEvents, Resources.Cancel)
                        .ConfigureAwait(true);

                if (result == false)
                {
                    return;
                }
            }

            // The filter accepts only files with the .sch extension.
            var type = new FileType("Event Sequence File (*.sch)", ".sch");
            var importResult = _fileDialogService.ShowOpenFileDialog(
                Application.Current.MainWindow, new[] { type }, type);
            if (importResult.IsValid)
            {
                ParseSchFile(importResult.FileName);
            }
        }

        /// <summary>
        /// Toggling rather than setting true means every call produces a property change, even on
        /// consecutive moves.
        /// </summary>
        private void KeepSelectedEventView()
        {
            ScrollEventsNow = !ScrollEventsNow;
        }

        private void LaneFlagsOnItemChanged(object sender, ItemChangedEventArgs e)
        {
            SetShowUseChampionshipSeeding();
        }

        /// <summary>
        /// Fills the shadow session, meet, events, lane flags and serial configuration from the
        /// settings package and the server; runs whenever the command service's load command fires.
        /// </summary>
        private async void LoadSettings(SaveSettingsPackage settings)
        {
            try
            {
                _fallbackSettings = settings.SwimmingSettings;
                var currentSessionId = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id;
                // Fetches the current session with its meet and the meet's record tags, then the
                // session's events with their record times.
                Session currentSession = await TimerClient.GetSessionAsync(currentSessionId, nameof(Session.SwimMeet), NavigationPropertyHelper.Include<Session>(session => session.SwimMeet.RecordTags));
                var currentSwimEvents = await TimerClient.GetSwimEventsForSessionAsync(currentSession.Id, nameof(SwimEvent.RecordTimes));
                // The events are replaced on the UI thread; the settings fields below are assigned
                // from this thread.
                _execute.OnUIThread(() =>
                {
                    _shadowEvents.Clear();
                    _shadowEvents.AddRange(currentSwimEvents);
                });

                // Other Session
                ShadowSession.Id = currentSessionId;

                // Timing resolution and the two start ends come from the package and are not
                // written back by SaveSettings.
                ShadowSession.Settings.TimingResolution = settings.SessionSpecificSettings.TimingResolution;
                ShadowSession.Settings.EvenLengthRaceStartEnd = settings.SessionSpecificSettings.EvenLengthRaceStartEnd;
                ShadowSession.Settings.OddLengthRaceStartEnd = settings.SessionSpecificSettings.OddLengthRaceStartEnd;
                ShadowSession.SessionNumber = currentSession.SessionNumber;
                ShadowSession.StartTime = currentSession.StartTime;
                ShadowSession.Tag = currentSession.Tag;

                // Lane Settings
                ShadowSession.Settings.PoolLength = settings.SessionSpecificSettings.PoolLength;
                ShadowSession.Settings.PoolUnit = settings.SessionSpecificSettings.PoolUnit;
                ShadowSession.Settings.FirstLane = settings.SessionSpecificSettings.FirstLane;

                // Per-course values are indexed by CurrentCourseId − 1, so course id 1 reads entry
                // 0.
                ShadowSession.Settings.LanesInPool = settings.SessionSpecificSettings
                    .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool;
                ShadowSession.Settings.NearEndLaneMapping = settings.SessionSpecificSettings
                    .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].NearEndLaneMapping;
                ShadowSession.Settings.FarEndLaneMapping = settings.SessionSpecificSettings
                    .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].FarEndLaneMapping;
                ShadowSession.Settings.NearEndAdvancedLaneMappingString = settings.SessionSpecificSettings
                    .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].NearEndAdvancedLaneMappingString;
                ShadowSession.Settings.FarEndAdvancedLaneMappingString = settings.SessionSpecificSettings
                    .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].FarEndAdvancedLaneMappingString;
                ShadowSession.Settings.AlwaysOffLanesString = settings.SessionSpecificSettings.AlwaysOffLanesString;

                ShadowSession.Settings.NearEndCableHarnessLaneMapping = settings.SessionSpecificSettings.NearEndCableHarnessLaneMapping;
                ShadowSession.Settings.FarEndCableHarnessLaneMapping = settings.SessionSpecificSettings.FarEndCableHarnessLaneMapping;

                ShadowSession.Settings.DefaultFarEndOptions = settings.SessionSpecificSettings.DefaultFarEndOptions;
                ShadowSession.Settings.DefaultFarEndRelay = settings.SessionSpecificSettings.DefaultFarEndRelay;
                ShadowSession.Settings.DefaultFarEndMaxRaceDistance = settings.SessionSpecificSettings.DefaultFarEndMaxRaceDistance;
                ShadowSession.Settings.EventSkipMode = settings.SessionSpecificSettings.EventSkipMode;

                // A length of 50 selects LCM whatever the unit; otherwise yards selects Yards and
                // anything else SCM. Setting SelectedCourse runs OnPropertyChanged, which rewrites
                // length and unit, so 50 yards becomes 50 meters.
                if (ShadowSession.Settings.PoolLength == 50)
                {
                    SelectedCourse = AvailableCourse.Lcm;
                }
                else if (ShadowSession.Settings.PoolUnit == PoolUnit.Yards)
                {
                    SelectedCourse = AvailableCourse.Yards;
                }
                else
                {
                    SelectedCourse = AvailableCourse.Scm;
                }

                ShadowSession.SwimMeet.Title = currentSession.SwimMeet.Title;
                ShadowSession.SwimMeet.IsArchived = currentSession.SwimMeet.IsArchived;
                ShadowSession.SwimMeet.StartDate = currentSession.SwimMeet.StartDate;
                ShadowSession.SwimMeet.EndDate = currentSession.SwimMeet.EndDate;
                ShadowSession.SwimMeet.GoverningBody = currentSession.SwimMeet.GoverningBody;
                ShadowSession.SwimMeet.Id = currentSession.SwimMeet.Id;
                ShadowSession.SwimMeet.IndividualPoints = currentSession.SwimMeet.IndividualPoints;
                ShadowSession.SwimMeet.RelayPoints = currentSession.SwimMeet.RelayPoints;
                // Tags are cloned into a new collection, so edits on this page do not touch the
                // fetched session's tag objects.
                ShadowSession.SwimMeet.RecordTags = new ObservableCollection<RecordTag>(currentSession.SwimMeet.RecordTags
                    .Select(t => t.Clone()));

                // Reads the race controller's current reset state so the meet and session edit
                // commands start enabled or disabled correctly.
                IsReset = _containerProvider.Resolve<ClientRaceController>().IsReset;
                UpdateSequenceCommands();
                // Serial configs are loaded first because InDeckLaneCount below reads
                // SelectedCourseMapping.
                await PopulateSerialConfigsAsync();
                // Flags are rebuilt with every lane on before the always-off lanes are applied;
                // reversing these steps would lose the off states.
                ResetLaneFlags();
                // Off lanes that have no flag, for example beyond LanesInPool, are silently
                // ignored.
                foreach (var offLane in settings.SessionSpecificSettings.AlwaysOffLanes)
                {
                    var laneFlag = LaneFlags.FirstOrDefault(ln => ln.LaneNumber == offLane);
                    if (laneFlag != null)
                    {
                        laneFlag.IsOn = false;
                    }
                }

                BackplaneType = TimerClient.ServerInfo.BackplaneType;
                // Lane limits apply only to the harness backplane; other backplanes keep the
                // 12-lane list from the constructor.
                if (BackplaneType == BackplaneType.Gen7RcuHarness)
                {
                    var serialHarnesses = (await TimerClient.GetConnectedDevicesAsync())
                        .OfType<Gen7DeviceNodeSerialHarness>().ToList();
                    // Each harness reaches its last lane at StartingLaneNumber + LaneCount − 1, so
                    // one starting at lane 5 with 4 lanes reaches 8; with no harness found the
                    // count is 1.
                    OnDeckLaneCount = serialHarnesses.Any() ? serialHarnesses.Max(h => h.LaneCount + h.StartingLaneNumber - 1) : 1;

                    InDeckLaneCount = SelectedCourseMapping?.LaneCount ?? 0;

                    // LanesInPool is clamped to the larger of the two counts, for example 10 lanes
                    // with limits 8 and 6 becomes 8, and the picker is rebuilt as 8 down to 1.
                    var maxLaneCount = Math.Max(InDeckLaneCount, OnDeckLaneCount);
                    if (ShadowSession.Settings.LanesInPool > maxLaneCount)
                    {
                        ShadowSession.Settings.LanesInPool = maxLaneCount;
                    }

                    LaneCountList = Enumerable.Range(1, maxLaneCount).OrderByDescending(i => i).ToList();
                }

                // Each on-deck serial section is shown only when the pool configured for that
                // end's harness is the current course.
                ShowSerialOnDeckNearEnd = settings.SwimmingSettings.NearEndCableHarnessPool ==
                                          ClientConstants.CurrentCourseId;
                ShowSerialOnDeckFarEnd = settings.SwimmingSettings.FarEndCableHarnessPool ==
                                         ClientConstants.CurrentCourseId;
                ShowSerialOnDeckMapping = IsSerial && (ShowSerialOnDeckNearEnd || ShowSerialOnDeckFarEnd);

                // Tracking is configured after all values are copied in, for the settings,
                // session, meet, tags, lane flags and events.
                ConfigureTrackedNotifyingObjects(ShadowSession.Settings, ShadowSession, ShadowSession.SwimMeet);
                ConfigureTrackedCollections(ShadowSession.SwimMeet.RecordTags, LaneFlags, _shadowEvents);
                SetShowUseChampionshipSeeding();
                // The championship seeding flag is assigned last, after
                // SetShowUseChampionshipSeeding has run.
                ShadowSession.Settings.UseChampionshipSeedingForMmData =
                    settings.SessionSpecificSettings.UseChampionshipSeedingForMmData;
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e,"{0}|");
            }
        }

        /// <summary>
        /// Swaps Order with the event directly below; if Order values have a gap, nothing moves.
        /// For example, selected order 3 and neighbour 4 become 4 and 3.
        /// </summary>
        private void MoveSequenceItemDown()
        {
            if (SelectedEventSequenceItem.Order == _shadowEvents.Max(e => e.Order))
            {
                return;
            }

            var otherSequenceItem = _shadowEvents.FirstOrDefault(e => e.Order == SelectedEventSequenceItem.Order + 1);
            if (otherSequenceItem == null)
            {
                return;
            }

            otherSequenceItem.Order = SelectedEventSequenceItem.Order;
            SelectedEventSequenceItem.Order = SelectedEventSequenceItem.Order + 1;
            UpdateSequenceCommands();
            // Refresh is needed because the view sorts by Order, which changed on items already in
            // the collection.
            EventSequenceView.Refresh();
            KeepSelectedEventView();
        }

        /// <summary>
        /// Swaps Order with the event directly above; orders at or below 1 cannot move up, and a
        /// gap above the selection also stops the move.
        /// </summary>
        private void MoveSequenceItemUp()
        {
            if (SelectedEventSequenceItem.Order <= 1)
            {
                return;
            }

            var otherSequenceItem = _shadowEvents.FirstOrDefault(e => e.Order == SelectedEventSequenceItem.Order - 1);
            if (otherSequenceItem == null)
            {
                return;
            }

            otherSequenceItem.Order = SelectedEventSequenceItem.Order;
            SelectedEventSequenceItem.Order = SelectedEventSequenceItem.Order - 1;
            UpdateSequenceCommands();
            EventSequenceView.Refresh();
            KeepSelectedEventView();
        }

        /// <summary>
        /// Reloads the event list from the server when the sequence changes elsewhere while
        /// settings are open, and tells the user if the change came from meet-manager data.
        /// </summary>
        private async void OnEventSequenceUpdatedEvent(EventSequenceUpdatedEventInfo info)
        {
            // Tracking is suspended while the list is replaced and restored in finally, even when
            // a fetch fails.
            IsTrackingOn = false;
            try
            {
                var currentSessionId = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id;
                var currentSession = await TimerClient.GetSessionAsync(currentSessionId);
                var currentSwimEvents = await TimerClient.GetSwimEventsForSessionAsync(currentSession.Id, nameof(SwimEvent.RecordTimes));
                _execute.OnUIThread(() =>
                {
                    _shadowEvents.Clear();
                    _shadowEvents.AddRange(currentSwimEvents);
                });

                if (info.FromMm)
                {
                    await _dialogService.ShowMessageAsync(Resources.NewEventsFromMM);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e,"{0}|");
            }
            finally
            {
                IsTrackingOn = true;
            }
        }

        /// <summary>
        /// Keeps the shared header and help overlay pointing at this page only while it is the
        /// active settings page.
        /// </summary>
        private void OnIsActiveChanged(object sender, EventArgs eventArgs)
        {
            if (IsActive)
            {
                EventAggregator.GetEvent<CurrentSettingsPageChangedEvent>().Publish(HeaderInfo);
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
                    new HelpContextChangedEventArgs(true, HelpDictionary, nameof(SessionSettingsViewModel)));
            }
            else
            {
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(
                    new HelpContextChangedEventArgs(false, HelpDictionary, nameof(SessionSettingsViewModel)));
            }
        }

        /// <summary>
        /// Reacts to this view model's own property changes: selection and view changes refresh
        /// sequence commands, course changes rewrite pool settings, and reset changes refresh the
        /// meet and session edit commands.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(SelectedEventSequenceItem):
                    UpdateSequenceCommands();
                    break;
                case nameof(EventSequenceView):
                    UpdateSequenceCommands();
                    break;
                case nameof(SelectedCourse):
                    // Each course fixes both length and unit: SCM is 25 meters, Yards is 25 yards,
                    // LCM is 50 meters; any other value throws.
                    switch (SelectedCourse)
                    {
                        case AvailableCourse.Scm:
                            ShadowSession.Settings.PoolLength = 25;
                            ShadowSession.Settings.PoolUnit = PoolUnit.Meters;
                            break;
                        case AvailableCourse.Yards:
                            ShadowSession.Settings.PoolLength = 25;
                            ShadowSession.Settings.PoolUnit = PoolUnit.Yards;
                            break;
                        case AvailableCourse.Lcm:
                            ShadowSession.Settings.PoolLength = 50;
                            ShadowSession.Settings.PoolUnit = PoolUnit.Meters;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // After the pool changes, each event's start end is recomputed, because
                    // EvenLengthCount may now differ, for example when 25 becomes 50.
                    foreach (var e in _shadowEvents)
                    {
                        e.StartEnd = e.EvenLengthCount
                            ? ShadowSession.Settings.EvenLengthRaceStartEnd
                            : ShadowSession.Settings.OddLengthRaceStartEnd;
                    }

                    break;
                case nameof(IsReset):
                    EditMeetSettingsCommand.RaiseCanExecuteChanged();
                    EditSessionSettingsCommand.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// Parses a semicolon-separated .sch file into events, replacing the current list; lines
        /// with fewer than ten fields or an unparsable number, distance or age are skipped.
        /// </summary>
        private void ParseSchFile(string schFileName)
        {
            // Field 8 marks a relay when it equals "R" in any case.
            bool IsRelay(string[] parts)
            {
                return string.Equals(parts[8], "R", StringComparison.InvariantCultureIgnoreCase);
            }

            if (File.Exists(schFileName))
            {
                // Fake yes click on new sequence item
                ClearSequenceCallback(true);

                // The whole file is read at once; a missing file leaves the sequence unchanged
                // because the clear happens inside the existence check.
                var schLines = File.ReadAllLines(schFileName);
                var index = 0;
                var swimEvents = new List<SwimEvent>();
                foreach (var schLine in schLines)
                {
                    // Fields are split on ';' and trimmed. Field 0 is the event number, 1 the
                    // round text, 3 gender, 4 and 5 ages, 6 distance, 7 stroke, 8 the relay flag
                    // and 9 the round code.
                    var parts = schLine.Split(';', StringSplitOptions.TrimEntries);
                    if (parts.Length >= 10)
                    {
                        // Order comes from the count of accepted events, not the line number, so
                        // when the second line is rejected the third becomes order 2.
                        var swimEvent = new SwimEvent { Order = index + 1, PoolUnit = ShadowSession.Settings.PoolUnit
                            , PoolLength = ShadowSession.Settings.PoolLength};

                        // Each later step runs only if the previous parse succeeded; gender,
                        // stroke and round never fail because unknown codes become custom values.
                        if (TryParseEventNumber(parts, out var eventNumber))
                        {
                            swimEvent.EventNumber = eventNumber;

                            if (TryParseDistance(parts, out var distance))
                            {
                                swimEvent.Distance = distance;
                                swimEvent.StartEnd = swimEvent.EvenLengthCount
                                    ? ShadowSession.Settings.EvenLengthRaceStartEnd
                                    : ShadowSession.Settings.OddLengthRaceStartEnd;
                                swimEvent.RaceOptions = SwimEvent.FarEndSplitOn(swimEvent, ShadowSession.Settings);

                                ParseGender(parts, out var gender, out var customGender);
                                swimEvent.Gender = gender;
                                swimEvent.CustomGender = customGender;

                                if (TryParseAges(parts, out var lowerAge, out var upperAge))
                                {
                                    swimEvent.LowerAge = lowerAge;
                                    swimEvent.UpperAge = upperAge;

                                    ParseStroke(parts, out var stroke, out var customStroke);
                                    swimEvent.Stroke = stroke;
                                    swimEvent.CustomStroke = customStroke;

                                    ParseRound(parts, out var round, out var customRound);
                                    swimEvent.Round = round;
                                    swimEvent.CustomRound = customRound;

                                    swimEvent.IsRelay = IsRelay(parts);
                                    index++;
                                    swimEvents.Add(swimEvent);
                                }
                            }
                        }
                    }
                }

                // Parsed events are added only after the whole file has been read; the first event
                // is then selected, or null when none were accepted.
                _shadowEvents.AddRange(swimEvents);
                SelectedEventSequenceItem = _shadowEvents.FirstOrDefault();

                UpdateSequenceCommands();
            }
        }

        /// <summary>
        /// Loads the serial segments and course configs, maps the configs to course mappings,
        /// resolves their segments and selects the mapping the server reports as current for this
        /// course.
        /// </summary>
        private async Task PopulateSerialConfigsAsync()
        {
            try
            {
                var segments = (await TimerClient.GetAllSerialSegmentsAsync()).ToList();
                var serialCourseConfigs = await TimerClient.GetAllSerialCourseConfigsAsync();
                var availableCourseMappings = _courseMappingMapper.Map<IEnumerable<CourseMapping>>(serialCourseConfigs);
                foreach (var mapping in availableCourseMappings)
                {
                    // Segment ids of 0 or less are left unresolved; a positive id with no matching
                    // segment leaves the segment null.
                    if (mapping.NearEndSegmentId > 0)
                    {
                        mapping.NearEndSegment = segments.FirstOrDefault(s => s.Id == mapping.NearEndSegmentId);
                    }

                    if (mapping.FarEndSegmentId > 0)
                    {
                        mapping.FarEndSegment = segments.FirstOrDefault(s => s.Id == mapping.FarEndSegmentId);
                    }
                }

                var currentConfigId = await TimerClient
                    .GetCurrentSerialCourseConfigAsync(new GetCurrentCourseSerialCourseConfigInfo(ClientConstants.CurrentCourseId));
                // A current config id of 0 clears the selection; otherwise the mapping with that
                // id is chosen, or null if none matches.
                SelectedCourseMapping =
                    currentConfigId == 0 ? null : availableCourseMappings.FirstOrDefault(m => m.Id == currentConfigId);
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e,"{0}|");
            }
        }

        /// <summary>
        /// A reset re-enables meet and session editing and lets SaveSettings write pool and lane
        /// values again.
        /// </summary>
        private void RaceReset(RaceResetEventInfo info)
        {
            IsReset = true;
        }

        /// <summary>
        /// When a race starts, pool and lane settings are reloaded from the live session,
        /// discarding unsaved edits to these fields, and the course is reselected by the same rule
        /// LoadSettings uses.
        /// </summary>
        private void RaceStarted(RaceStartedEventInfo info)
        {
            IsReset = false;
            var session = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession);
            ShadowSession.Settings.PoolLength = session.Settings.PoolLength;
            ShadowSession.Settings.PoolUnit = session.Settings.PoolUnit;
            ShadowSession.Settings.FirstLane = session.Settings.FirstLane;
            ShadowSession.Settings.LanesInPool = session.Settings
                .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool;
            ShadowSession.Settings.NearEndLaneMapping = session.Settings
                .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].NearEndLaneMapping;
            ShadowSession.Settings.FarEndLaneMapping = session.Settings
                .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].FarEndLaneMapping;
            ShadowSession.Settings.NearEndAdvancedLaneMappingString = session.Settings
                .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].NearEndAdvancedLaneMappingString;
            ShadowSession.Settings.FarEndAdvancedLaneMappingString = session.Settings
                .PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].FarEndAdvancedLaneMappingString;
            ShadowSession.Settings.AlwaysOffLanesString = session.Settings.AlwaysOffLanesString;

            if (ShadowSession.Settings.PoolLength == 50)
            {
                SelectedCourse = AvailableCourse.Lcm;
            }
            else if (ShadowSession.Settings.PoolUnit == PoolUnit.Yards)
            {
                SelectedCourse = AvailableCourse.Yards;
            }
            else
            {
                SelectedCourse = AvailableCourse.Scm;
            }
        }

        /// <summary>
        /// Rebuilds one flag per lane, all on, discarding every earlier on/off state; the order
        /// follows the near-end mapping, so Reversed lists 8 down to 1 for eight lanes.
        /// </summary>
        private void ResetLaneFlags()
        {
            var laneCount = ShadowSession.Settings.LanesInPool;
            LaneFlags.Clear();
            switch (ShadowSession.Settings.NearEndLaneMapping)
            {
                // Even and Advanced list lanes ascending; any other mapping value leaves the list
                // empty.
                case LaneMapping.Even:
                case LaneMapping.Advanced:
                    for (var i = 1; i <= laneCount; i++)
                    {
                        LaneFlags.Add(new LaneOnOffFlag { LaneNumber = i, IsOn = true });
                    }

                    break;
                case LaneMapping.Reversed:
                    for (var i = laneCount; i >= 1; i--)
                    {
                        LaneFlags.Add(new LaneOnOffFlag { LaneNumber = i, IsOn = true });
                    }

                    break;
            }
        }

        /// <summary>
        /// Hands the working events, the session id and the shadow meet to the package every time;
        /// pool, lane and seeding settings are written only while IsReset is true, so edits made
        /// during a race are not saved.
        /// </summary>
        private void SaveSettings(SaveSettingsPackage settings)
        {
            _logger.LogDebugWithCallerName("{0}: SessionSettingsViewModel");
            settings.EventsToSave = _shadowEvents;
            settings.SessionIdToSave = ShadowSession.Id;
            settings.SwimMeetToSave = ShadowSession.SwimMeet;
            if (IsReset)
            {
                settings.SessionSpecificSettings.PoolLength = ShadowSession.Settings.PoolLength;
                settings.SessionSpecificSettings.PoolUnit = ShadowSession.Settings.PoolUnit;
                settings.SessionSpecificSettings.FirstLane = ShadowSession.Settings.FirstLane;
                // Writes into the slot for the current course, CurrentCourseId − 1, leaving the
                // other courses' lane mappings unchanged.
                settings.SessionSpecificSettings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1]
                    .LanesInPool = ShadowSession.Settings.LanesInPool;
                settings.SessionSpecificSettings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1]
                    .NearEndLaneMapping = ShadowSession.Settings.NearEndLaneMapping;
                settings.SessionSpecificSettings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1]
                    .FarEndLaneMapping = ShadowSession.Settings.FarEndLaneMapping;
                settings.SessionSpecificSettings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1]
                    .NearEndAdvancedLaneMappingString = ShadowSession.Settings.NearEndAdvancedLaneMappingString;
                settings.SessionSpecificSettings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1]
                    .FarEndAdvancedLaneMappingString = ShadowSession.Settings.FarEndAdvancedLaneMappingString;
                // Lanes that are off are saved as a comma-separated list, so lanes 1 and 10 off
                // give "1,10" and all lanes on give an empty string.
                var lanesOff = LaneFlags.Where(lane => !lane.IsOn).Select(lane => lane.LaneNumber);
                settings.SessionSpecificSettings.AlwaysOffLanesString = string.Join(",", lanesOff);
                settings.SessionSpecificSettings.NearEndCableHarnessLaneMapping =
                    ShadowSession.Settings.NearEndCableHarnessLaneMapping;
                settings.SessionSpecificSettings.FarEndCableHarnessLaneMapping =
                    ShadowSession.Settings.FarEndCableHarnessLaneMapping;
                settings.SessionSpecificSettings.UseChampionshipSeedingForMmData =
                    ShadowSession.Settings.UseChampionshipSeedingForMmData;
                settings.SessionSpecificSettings.EventSkipMode = ShadowSession.Settings.EventSkipMode;
            }
        }

        /// <summary>
        /// Handles only the selected event: a distance change re-picks its start end by even or odd
        /// length count.
        /// </summary>
        private void SelectedEventSequenceItemOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Update Start
            if (args.PropertyName == nameof(SelectedEventSequenceItem.Distance))
            {
                SelectedEventSequenceItem.StartEnd = SelectedEventSequenceItem.EvenLengthCount
                    ? ShadowSession.Settings.EvenLengthRaceStartEnd
                    : ShadowSession.Settings.OddLengthRaceStartEnd;
            }
        }

        /// <summary>
        /// The Distance change is what SelectedEventSequenceItemOnPropertyChanged and
        /// ShadowEventsOnItemChanged react to, updating start end and race options.
        /// </summary>
        private void SetCurrentItemDistance(int? distance)
        {
            SelectedEventSequenceItem.Distance = distance.Value;
        }

        /// <summary>
        /// Choosing Custom asks for a tag, prefilled with the current one, and changes nothing if
        /// the dialog is cancelled; any other value is applied directly, with null becoming the
        /// enum default.
        /// </summary>
        private async void SetGender(Gender? gender)
        {
            if (gender == Gender.Custom)
            {
                var dialog = new CustomInputViewModel("Custom Gender Tag", "Enter Custom Gender Tag:",
                    _selectedEventSequenceItem.CustomGender);
                var dialogResult = await _dialogService.ShowDialogFromViewModelAsync(dialog);
                if (dialogResult.Confirmed)
                { 
                    _selectedEventSequenceItem.Gender = Gender.Custom;
                    _selectedEventSequenceItem.CustomGender = dialogResult.Input;
                }
            }
            else
            {
                _selectedEventSequenceItem.Gender = gender.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Same pattern as SetGender for the event round and its custom tag.
        /// </summary>
        private async void SetRound(EventRound? round)
        {
            if (round == EventRound.Custom)
            {
                var dialog = new CustomInputViewModel("Custom Event Round", "Enter Custom Event Round Tag:",
                    _selectedEventSequenceItem.CustomRound);
                var dialogResult = await _dialogService.ShowDialogFromViewModelAsync(dialog);
                if (dialogResult.Confirmed)
                {
                    _selectedEventSequenceItem.Round = EventRound.Custom;
                    _selectedEventSequenceItem.CustomRound = dialogResult.Input;
                }
            }
            else
            {
                _selectedEventSequenceItem.Round = round.GetValueOrDefault();
            }
        }

        /// <summary>
        /// True only for a 10-lane pool with FirstLane.One whose lane 1 and lane 10 flags both
        /// exist and are off; a missing flag gives null, which is not false, so the option stays
        /// hidden.
        /// </summary>
        private void SetShowUseChampionshipSeeding()
        {
            ShowUseChampionshipSeeding = ShadowSession.Settings.LanesInPool == 10 && 
                                         ShadowSession.Settings.FirstLane == FirstLane.One && 
                                         LaneFlags.FirstOrDefault(l => l.LaneNumber == 1)?.IsOn == false && 
                                         LaneFlags.FirstOrDefault(l => l.LaneNumber == 10)?.IsOn == false;
        }

        /// <summary>
        /// Same pattern as SetGender for the stroke and its custom tag.
        /// </summary>
        private async void SetStroke(Stroke? stroke)
        {
            if (stroke == Stroke.CustomStroke)
            {
                var dialog = new CustomInputViewModel("Custom Stroke", "Enter Custom Stroke Tag:",
                    _selectedEventSequenceItem.CustomStroke);
                var dialogResult = await _dialogService.ShowDialogFromViewModelAsync(dialog);
                if (dialogResult.Confirmed)
                {
                    _selectedEventSequenceItem.Stroke = Stroke.CustomStroke;
                    _selectedEventSequenceItem.CustomStroke = dialogResult.Input;
                }
            }
            else
            {
                _selectedEventSequenceItem.Stroke = stroke.GetValueOrDefault();
            }
        }

        /// <summary>
        /// The changed item is found by e.Index in _shadowEvents, and only a Distance change
        /// recomputes its race options from the current settings.
        /// </summary>
        private void ShadowEventsOnItemChanged(object sender, ItemChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SwimEvent.Distance))
            {
                SwimEvent itemToRefreshRaceOptions = _shadowEvents[e.Index];
                itemToRefreshRaceOptions.RaceOptions =
                    SwimEvent.FarEndSplitOn(itemToRefreshRaceOptions, ShadowSession.Settings);
            }
        }

        /// <summary>
        /// Propagates settings changes: unit and length are pushed to every event, lane-count and
        /// first-lane changes refresh the range texts and seeding visibility, and mapping changes
        /// rebuild lane flags and refresh the edit-mapping commands.
        /// </summary>
        private void ShadowSessionSettingsOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ShadowSession.Settings.PoolUnit):
                    foreach (var evt in _shadowEvents)
                    {
                        evt.PoolUnit = ShadowSession.Settings.PoolUnit;
                    }

                    break;
                case nameof(ShadowSession.Settings.PoolLength):
                    foreach (var evt in _shadowEvents)
                    {
                        evt.PoolLength = ShadowSession.Settings.PoolLength;
                    }

                    break;
                case nameof(ShadowSession.Settings.LanesInPool):
                    // On the harness backplane, flags whether the new lane count exceeds the
                    // in-deck or on-deck count; for example 10 lanes against 8 in-deck sets
                    // ExceedsInDeckLaneCount.
                    if (BackplaneType == BackplaneType.Gen7RcuHarness)
                    {
                        ExceedsInDeckLaneCount = ShadowSession.Settings.LanesInPool > InDeckLaneCount;
                        ExceedsOnDeckLaneCount = ShadowSession.Settings.LanesInPool > OnDeckLaneCount;
                    }

                    SetShowUseChampionshipSeeding();
                    // Lane flags are rebuilt on the UI thread whenever the lane count changes,
                    // which turns every lane back on.
                    _execute.OnUIThread(ResetLaneFlags);
                    RaisePropertyChanged(nameof(LanesNormalText));
                    RaisePropertyChanged(nameof(LanesReversedText));
                    break;
                case nameof(ShadowSession.Settings.FirstLane):
                    SetShowUseChampionshipSeeding();
                    RaisePropertyChanged(nameof(LanesNormalText));
                    RaisePropertyChanged(nameof(LanesReversedText));
                    break;
                case nameof(ShadowSession.Settings.NearEndLaneMapping):
                case nameof(ShadowSession.Settings.FarEndLaneMapping):
                    _execute.OnUIThread(ResetLaneFlags);
                    EditLaneMappingCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(ShadowSession.Settings.NearEndCableHarnessLaneMapping):
                case nameof(ShadowSession.Settings.FarEndCableHarnessLaneMapping):
                    _execute.OnUIThread(ResetLaneFlags);
                    EditLaneMappingSerialCommand.RaiseCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// After confirmation, renumbers Order by EventNumber, so events numbered 3, 1, 2 get
        /// orders 3, 1, 2; OrderBy is stable, so equal numbers keep their collection order.
        /// </summary>
        private async void SortSequence()
        {
            if (await _dialogService.ShowYesNoQuestionAsync(Resources.ConfirmSortEventSequence))
            {
                var order = 1;
                foreach (var evt in _shadowEvents.OrderBy(e => e.EventNumber))
                {
                    evt.Order = order++;
                }

                EventSequenceView.Refresh();
            }
        }

        /// <summary>
        /// Marshals to the UI thread and reads the backing fields directly, so it relies on those
        /// commands already having been created through their properties;
        /// SetCurrentItemDistanceCommand is reached through its property instead.
        /// </summary>
        private void UpdateSequenceCommands()
        {
            _execute.OnUIThread(() =>
            {
                _deleteSequenceItemCommand.RaiseCanExecuteChanged();
                _moveSequenceItemDownCommand.RaiseCanExecuteChanged();
                _moveSequenceItemUpCommand.RaiseCanExecuteChanged();
                _clearSequenceCommand.RaiseCanExecuteChanged();
                SetCurrentItemDistanceCommand.RaiseCanExecuteChanged();
                _editRecordTimesCommand.RaiseCanExecuteChanged();
                // The sequence editor is enabled only while an event is selected.
                SequenceEditorEnabled = _selectedEventSequenceItem != null;
                _sortSequenceCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Asks whether to overwrite or append only when events exist; a null answer cancels, and
        /// the chosen value is carried to DefaultSequenceCallback through the dialog's Overwrite
        /// flag.
        /// </summary>
        private async void UseDefaultSequence()
        {
            bool? overwrite = true;
            if (_shadowEvents.Any())
            {
                overwrite = await _dialogService.ShowQuestionWithAnswersAsync(
                    Resources.OverwriteEventSequence, Resources.OverwriteExistingEvents,
                    Resources.AppendToEndOfSequence, Resources.Cancel);

                if (!overwrite.HasValue)
                {
                    return;
                }
            }

            var vm = new DefaultSequenceViewModel
            {
                OkCancelVisible = true,
                Overwrite = overwrite.Value
            };
            _dialogService.ShowDialogFromViewModel(vm, DefaultSequenceCallback, false);
        }
        
        /// <summary>
        /// Field 0 must be an integer; on failure the out value is 0.
        /// </summary>
        internal static bool TryParseEventNumber(string[] parts, out int eventNumber)
        {
            if (int.TryParse(parts[0], out var val))
            {
                eventNumber = val;
                return true;
            }

            eventNumber = 0;
            return false;
        }

        /// <summary>
        /// Field 6 must be an integer; on failure the out value is 0.
        /// </summary>
        internal static bool TryParseDistance(string[] parts, out int distance)
        {
            if (int.TryParse(parts[6], out var val))
            {
                distance = val;
                return true;
            }

            distance = 0;
            return false;
        }

        /// <summary>
        /// Detects "Swim-off" and "Time Trial" anywhere in field 1, ignoring case.
        /// </summary>
        internal static void ParseRoundFlags(string[] parts, out bool isSwimOff, out bool isTimeTrial)
        {
            isSwimOff = false;
            isTimeTrial = false;
            isSwimOff = parts[1].Contains("Swim-off", StringComparison.InvariantCultureIgnoreCase);
            isTimeTrial = parts[1].Contains("Time Trial", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Field 3 maps F, M, G, B and X, in any case, to genders; any other text, including empty,
        /// becomes Custom with the original text kept as the custom tag.
        /// </summary>
        internal static void ParseGender(string[] parts, out Gender gender, out string customString)
        {
            customString = String.Empty;
            switch (parts[3].ToUpperInvariant())
            {
                case "F":
                    gender = Gender.Female;
                    break;
                case "M":
                    gender = Gender.Male;
                    break;
                case "G":
                    gender = Gender.Girls;
                    break;
                case "B":
                    gender = Gender.Boys;
                    break;
                case "X":
                    gender = Gender.Mixed;
                    break;
                default:
                    gender = Gender.Custom;
                    customString = parts[3];
                    break;
            }
        }

        /// <summary>
        /// Field 7 maps letters A to H, in any case, to strokes; any other text becomes
        /// CustomStroke with the original text kept.
        /// </summary>
        internal static void ParseStroke(string[] parts, out Stroke stroke, out string customStroke)
        {
            customStroke = String.Empty;
            switch (parts[7].ToUpperInvariant())
            {
                case "A":
                    stroke = Stroke.FreestyleAll;
                    break;
                case "B":
                    stroke = Stroke.Backstroke;
                    break;
                case "C":
                    stroke = Stroke.Breaststroke;
                    break;
                case "D":
                    stroke = Stroke.Butterfly;
                    break;
                case "E":
                    stroke = Stroke.IndividualMedley;
                    break;
                case "F":
                    stroke = Stroke.FreestyleGirls;
                    break;
                case "G":
                    stroke = Stroke.FreestyleBoys;
                    break;
                case "H":
                    stroke = Stroke.Freestyle;
                    break;
                default:
                    stroke = Stroke.CustomStroke;
                    customStroke = parts[7];
                    break;
            }
        }

        /// <summary>
        /// Both age fields must parse or the line is rejected; a lower age of 0 and an upper age of
        /// 109 are stored as null, so "0" and "109" give null and null while "9" and "10" stay 9
        /// and 10.
        /// </summary>
        internal static bool TryParseAges(string[] parts, out int? lowerAge, out int? upperAge)
        {
            var lower = parts[4];
            var upper = parts[5];
            if (int.TryParse(lower, out var lowerVal) && int.TryParse(upper, out var upperVal))
            {
                lowerAge = lowerVal == 0 ? null : lowerVal;
                upperAge = upperVal == 109 ? null : upperVal;
                return true;
            }

            lowerAge = default;
            upperAge = default;
            return false;
        }

        /// <summary>
        /// Swim-off text in field 1 takes precedence over time-trial text, and both override field
        /// 9; otherwise P, S and F map to prelims, semis and finals, and anything else becomes
        /// Custom with the original text.
        /// </summary>
        internal static void ParseRound(string[] parts, out EventRound round, out string customRound)
        {
            customRound = String.Empty;
            ParseRoundFlags(parts, out var isSwimOff, out var isTimeTrial);
            if (isSwimOff)
            {
                round = EventRound.SwimOff;
                return;
            }
            if (isTimeTrial)
            {
                round = EventRound.TimeTrial;
                return;
            }
            switch (parts[9].ToUpperInvariant())
            {
                case "P":
                    round = EventRound.Prelims;
                    break;
                case "S":
                    round = EventRound.Semis;
                    break;
                case "F":
                    round = EventRound.Finals;
                    break;
                default:
                    round = EventRound.Custom;
                    customRound = parts[9];
                    break;
            }
        }
    }
}
