/*
 * Backs the dialog where the user either picks an existing session of a swim meet or describes a
 * new one: its number, start time, pool length and, on serial timers, a course mapping. Property
 * setters raise PropertyChanged, and the class listens to its own event in OnPropertyChanged.
 * There it reruns the Validate methods, recomputes IsOk through CanNextSessionNext and refreshes
 * OkCommand, so most state changes flow through that one handler. PopulateSerialConfigs loads
 * segments and serial course configs from the current timer connection and turns them into
 * CourseMapping objects with their segments resolved. Ok adds a yes/no confirmation before
 * accepting a serial setup whose mapping is not valid under the current configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Data;
using AutoMapper;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Data.Commands;
using Microsoft.Extensions.Logging;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    public sealed class CreateOrSelectSessionViewModel : ConfirmationViewModelBindableBase, INewSessionData
    {
        /// <summary>
        /// Used only in PopulateSerialConfigs, to turn the timer's serial course configs into
        /// CourseMapping objects.
        /// </summary>
        private readonly IMapper _courseMappingMapper;
        private readonly IDialogService _dialogService;
        private readonly ILogger<CreateOrSelectSessionViewModel> _logger;
        private readonly ITimerClientManager _timerClientManager;

        private ObservableCollection<CourseMapping> _availableCourseMappings;
        private bool _createNewMeet;
        private bool _createNewSession;

        /// <summary>
        /// Starts with a fresh instance so DefaultEventSequenceItems has one to read before a
        /// caller assigns another.
        /// </summary>
        private DefaultSequenceViewModel _defaultSequenceViewModel = new DefaultSequenceViewModel();

        /// <summary>
        /// Default view over Sessions, sorted by SessionNumber descending; OnPropertyChanged
        /// rebuilds it whenever Sessions is replaced.
        /// </summary>
        private ICollectionView _filteredSessions;

        private bool _firstTime;
        private GoverningBody _governingBody;

        private bool _hideOkCancelButtons;

        private bool _isAddingDefaultEvents;

        private bool _isEditing;

        private bool _isSerial;

        private DateTime? _meetEndDate;

        private List<SwimMeet> _meets;

        private DateTime? _meetStartDate;

        private int _minSessionNumber;

        private string _newMeetName;

        private DelegateCommand _refreshSerialConfigsCommand;

        /// <summary>
        /// Segments cached by the last PopulateSerialConfigs run, used to resolve each mapping's
        /// near and far segment ids.
        /// </summary>
        private List<Gen7SerialSegment> _segments;

        private CourseMapping _selectedCourseMapping;

        private AvailableCourse? _selectedLengthAndUnit;

        private SwimMeet _selectedMeet;
        private Session _selectedSession;
        private int? _sessionNumber;

        private List<Session> _sessions;
        private DateTime? _sessionStartDateTime;

        private string _sessionTag;

        private SwimmingSettings _settings;

        private bool _showCancelButton;

        private bool _showPoolLengthAndUnit;

        /// <summary>
        /// Set from MeetStartDate to midnight of that day, so a start at 14:30 gives 00:00:00 the
        /// same day.
        /// </summary>
        private DateTime _startDateRangeBeginning;

        /// <summary>
        /// Set from MeetEndDate to 23:59:59 of that day, so the range covers the whole final day.
        /// </summary>
        private DateTime _startDateRangeEnd;
        private bool _useExistingMeet;
        private bool _useExistingSession;

        public CreateOrSelectSessionViewModel(ITimerClientManager timerClientManager, IMapper mapper,
            IDialogService dialogService, ILogger<CreateOrSelectSessionViewModel> logger)
        {
            _timerClientManager = timerClientManager;
            
            _dialogService = dialogService;
            _logger = logger;
            // These assignments run before the handler is attached, so they do not reach
            // OnPropertyChanged; the validations below are called by hand instead.
            CreateNewMeet = true;
            CreateNewSession = true;
            UseExistingSession = false;
            _courseMappingMapper = mapper;
            CancelText = Resources.Back;
            Title = Resources.SelectCreateSession;
            // In this state none of the checks adds an error. SelectedMeet is null, so no session
            // number can clash. IsSerial is false, so no mapping is required.
            // ShowPoolLengthAndUnit is false, so no pool length is required.
            ValidateSessionNumber();
            ValidateCourseMapping();
            ValidatePoolSelection();
            // Attached last; from here on every property change routes through OnPropertyChanged.
            PropertyChanged += OnPropertyChanged;
        }

        public ObservableCollection<CourseMapping> AvailableCourseMappings
        {
            get => _availableCourseMappings;
            set => SetProperty(ref _availableCourseMappings, value);
        }

        public DefaultSequenceViewModel DefaultSequenceViewModel
        {
            get => _defaultSequenceViewModel;
            set
            {
                // Compares by reference, and OnPropertyChanged has no case for this property, so
                // swapping it triggers no validation.
                if (value == _defaultSequenceViewModel) return;
                _defaultSequenceViewModel = value;
                RaisePropertyChanged();
            }
        }

        public ICollectionView FilteredSessions
        {
            get => _filteredSessions;
            set => SetProperty(ref _filteredSessions, value);
        }

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        public bool IsSerial
        {
            get => _isSerial;
            set => SetProperty(ref _isSerial, value);
        }

        public List<SwimMeet> Meets
        {
            get => _meets;
            set => SetProperty(ref _meets, value);
        }

        public int MinSessionNumber
        {
            get => _minSessionNumber;
            set => SetProperty(ref _minSessionNumber, value);
        }

        public DelegateCommand RefreshSerialConfigsCommand
        {
            get => _refreshSerialConfigsCommand;
            set => SetProperty(ref _refreshSerialConfigsCommand, value);
        }

        public List<Session> Sessions
        {
            get => _sessions;
            set => SetProperty(ref _sessions, value);
        }

        public SwimmingSettings Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        public bool ShowCancelButton
        {
            get => _showCancelButton;
            set => SetProperty(ref _showCancelButton, value);
        }

        public bool ShowPoolLengthAndUnit
        {
            get => _showPoolLengthAndUnit;
            set => SetProperty(ref _showPoolLengthAndUnit, value);
        }

        public DateTime StartDateRangeBeginning
        {
            get => _startDateRangeBeginning;
            set => SetProperty(ref _startDateRangeBeginning, value);
        }

        public DateTime StartDateRangeEnd
        {
            get => _startDateRangeEnd;
            set => SetProperty(ref _startDateRangeEnd, value);
        }

        /// <summary>
        /// Resolved on every access, so calls go to whichever connection the manager holds as
        /// current at that moment.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        public bool CreateNewMeet
        {
            get => _createNewMeet;
            set => SetProperty(ref _createNewMeet, value);
        }

        public bool CreateNewSession
        {
            get => _createNewSession;
            set => SetProperty(ref _createNewSession, value);
        }

        public IEnumerable<DefaultEventSequenceItem> DefaultEventSequenceItems
        {
            get
            {
                // Junior varsity events are added through GetSequenceWithJvEvents only when both
                // flags are set; otherwise the selected sequence's items are returned as they are.
                if (DefaultSequenceViewModel.IncludeJuniorVarsity && DefaultSequenceViewModel.JvByEvent)
                {
                    return DefaultSequenceViewModel.SelectedSequence.GetSequenceWithJvEvents();
                }

                return DefaultSequenceViewModel.SelectedSequence.SequenceItems;
            }
        }

        public bool FirstTime
        {
            get => _firstTime;
            set => SetProperty(ref _firstTime, value);
        }

        public GoverningBody GoverningBody
        {
            get => _governingBody;
            set => SetProperty(ref _governingBody, value);
        }

        public bool IsAddingDefaultEvents
        {
            get => _isAddingDefaultEvents;
            set
            {
                if (value == _isAddingDefaultEvents) return;
                _isAddingDefaultEvents = value;
                RaisePropertyChanged();
            }
        }

        public DateTime? MeetEndDate
        {
            get => _meetEndDate;
            set => SetProperty(ref _meetEndDate, value);
        }

        public DateTime? MeetStartDate
        {
            get => _meetStartDate;
            set => SetProperty(ref _meetStartDate, value);
        }

        public string NewMeetName
        {
            get => _newMeetName;
            set => SetProperty(ref _newMeetName, value);
        }

        public CourseMapping SelectedCourseMapping
        {
            get => _selectedCourseMapping;
            set => SetProperty(ref _selectedCourseMapping, value);
        }

        public AvailableCourse? SelectedLengthAndUnit
        {
            get => _selectedLengthAndUnit;
            set => SetProperty(ref _selectedLengthAndUnit, value);
        }

        public SwimMeet SelectedMeet
        {
            get => _selectedMeet;
            set => SetProperty(ref _selectedMeet, value);
        }

        public Session SelectedSession
        {
            get => _selectedSession;
            set => SetProperty(ref _selectedSession, value);
        }

        public int? SessionNumber
        {
            get => _sessionNumber;
            set => SetProperty(ref _sessionNumber, value);
        }

        public DateTime? SessionStartDateTime
        {
            get => _sessionStartDateTime;
            set => SetProperty(ref _sessionStartDateTime, value);
        }

        public string SessionTag
        {
            get => _sessionTag;
            set => SetProperty(ref _sessionTag, value);
        }

        public bool UseExistingMeet
        {
            get => _useExistingMeet;
            set => SetProperty(ref _useExistingMeet, value);
        }

        public bool UseExistingSession
        {
            get => _useExistingSession;
            set => SetProperty(ref _useExistingSession, value);
        }

        public bool HideOkCancelButtons
        {
            get => _hideOkCancelButtons;
            set => SetProperty(ref _hideOkCancelButtons, value);
        }

        /// <summary>
        /// Public so callers can recompute IsOk after changing values OnPropertyChanged does not
        /// watch, such as IsSerial or FirstTime.
        /// </summary>
        public void InvokeCanNextSessionNext()
        {
            IsOk = CanNextSessionNext();
        }
        private bool CanNextSessionNext()
        {
            // When editing, the dialog can always proceed, whatever else is filled in.
            if (IsEditing)
            {
                return true;
            }

            var canProceed = true;
            // A serial timer on first use needs a course mapping before anything else counts.
            if (IsSerial && FirstTime)
            {
                canProceed = SelectedCourseMapping != null;
            }

            
            if (CreateNewSession)
            {
                // A new session needs start time, number and pool length. With number 3 and a
                // start time but no length, the result is false.
                return canProceed && SessionStartDateTime.HasValue && SessionNumber.HasValue && SelectedLengthAndUnit.HasValue;
            }
            
            // An existing session needs only a selection, besides the mapping rule above.
            return canProceed && SelectedSession != null;
        }

        /// <summary>
        /// Declared async void because it awaits a dialog. Non-serial sessions and serial sessions
        /// past first use go straight to base.Ok.
        /// </summary>
        protected override async void Ok(object? obj)
        {
            if (!IsSerial)
            {
                base.Ok(obj);
                return;
            }
            if (FirstTime && IsSerial)
            {
                // The "!= true" test catches both a missing mapping and one flagged invalid.
                if (SelectedCourseMapping?.IsValidUnderCurrentConfig != true)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(
                        Resources.InvalidCourseMapping);
                    sb.AppendLine();
                    // The mapping's error text is added only when a mapping exists.
                    if (SelectedCourseMapping != null)
                    {
                        sb.AppendLine(SelectedCourseMapping.MappingErrorsString);
                        sb.AppendLine();
                    }

                    sb.AppendLine(
                        Resources.DoYouWishToProceed);
                    sb.AppendLine();
                    if (!await _dialogService.ShowYesNoQuestionAsync(
                            sb.ToString()))
                    {
                        // Answering No returns without calling base.Ok, so the dialog stays open.
                        return;
                    }

                    base.Ok(obj);
                }
                else
                {
                    base.Ok(obj);
                }
            }
            else
            {
                base.Ok(obj);
            }

        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Sessions):
                    // Takes the shared default view for the new list, then replaces any earlier
                    // sort with SessionNumber descending.
                    FilteredSessions = CollectionViewSource.GetDefaultView(Sessions);
                    FilteredSessions.SortDescriptions.Clear();
                    FilteredSessions.SortDescriptions.Add(new SortDescription("SessionNumber",
                        ListSortDirection.Descending));
                    break;
                case nameof(SelectedMeet):
                    // A null meet leaves the previous Sessions and SelectedSession in place.
                    if (SelectedMeet == null) break;
                    // Assigning Sessions re-enters this handler and rebuilds FilteredSessions.
                    // Setting SelectedSession then selects the highest-numbered session and
                    // re-enters again.
                    Sessions = SelectedMeet.Sessions.ToList();
                    var orderedSessions = Sessions.OrderByDescending(s => s.SessionNumber);
                    SelectedSession = orderedSessions.FirstOrDefault();
                    break;
                case nameof(CreateNewSession):
                case nameof(UseExistingSession):
                case nameof(SelectedSession):
                    ValidateSessionNumber();
                    ValidatePoolSelection();
                    // SetSerialConfig may change SelectedCourseMapping, which re-enters this
                    // handler through the SelectedCourseMapping case.
                    SetSerialConfig();
                    // IsOk is recomputed after the validations so the view and OkCommand see the
                    // same state.
                    IsOk = CanNextSessionNext();
                    OkCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(SelectedCourseMapping):
                    ValidateSessionNumber();
                    ValidateCourseMapping();
                    IsOk = CanNextSessionNext();
                    OkCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(SessionNumber):
                    ValidateSessionNumber();
                    IsOk = CanNextSessionNext();
                    OkCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(SessionStartDateTime):
                    ValidateSessionNumber();
                    IsOk = CanNextSessionNext();
                    OkCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(Settings):
                    // Keeps GoverningBody in step with the assigned settings object.
                    GoverningBody = Settings.GoverningBody;
                    break;
                case nameof(SelectedLengthAndUnit):
                case nameof(ShowPoolLengthAndUnit):
                    ValidatePoolSelection();
                    IsOk = CanNextSessionNext();
                    OkCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(IsEditing):
                    // Editing forces new-session mode and a Cancel button. Each assignment
                    // re-enters this handler through its own case.
                    if (IsEditing)
                    {
                        Title = Resources.EditSessionSettings;
                        CreateNewSession = true;
                        UseExistingSession = false;
                        ShowCancelButton = true;
                    }
                    else
                    {
                        Title = Resources.SelectCreateSession;
                    }
                    ValidatePoolSelection();
                    IsOk = CanNextSessionNext();
                    OkCommand.RaiseCanExecuteChanged();
                    break;
                case nameof(ShowCancelButton):
                    // The cancel button reads "Cancel" when shown explicitly and "Back" otherwise.
                    CancelText = ShowCancelButton ? Resources.Cancel : Resources.Back;
                    break;
                case nameof(MeetStartDate):
                {
                    if (MeetStartDate.HasValue)
                    {
                        var startDate = MeetStartDate.Value;
                        // Only the date part is kept; the time is forced to 00:00:00 local.
                        StartDateRangeBeginning = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0, DateTimeKind.Local);
                    }

                    break;
                }
                case nameof(MeetEndDate):
                    if (MeetEndDate.HasValue)
                    {
                        var endDate = MeetEndDate.Value;
                        // Only the date part is kept; the time is forced to 23:59:59 local, the
                        // last whole second of the day.
                        StartDateRangeEnd = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59, DateTimeKind.Local);
                    }

                    break;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Any failure is logged and swallowed,
        /// leaving the earlier mappings in place.
        /// </summary>
        public async void PopulateSerialConfigs()
        {
            try
            {
                // ConfigureAwait(true) keeps continuations on the captured context, and the
                // awaiter below switches to the UI thread before the bound collection is replaced.
                var segments = await TimerClient.GetAllSerialSegmentsAsync().ConfigureAwait(true);
                var serialConfigs = await TimerClient.GetAllSerialCourseConfigsAsync()
                    .ConfigureAwait(true);
                // Mapping runs before the collection is published, so the view sees only fully
                // built mappings.
                var courseMappings = _courseMappingMapper.Map<IEnumerable<CourseMapping>>(serialConfigs);
                _segments = segments.ToList();
                await UiThreadAwaiter.Thread;
                AvailableCourseMappings = courseMappings.ToObservableCollection();
                foreach (var mapping in AvailableCourseMappings)
                {
                    // An id of zero or less means no segment. An id with no match in the cached
                    // segments leaves the segment null.
                    if (mapping.NearEndSegmentId > 0)
                    {
                        mapping.NearEndSegment = _segments.FirstOrDefault(s => s.Id == mapping.NearEndSegmentId);
                    }

                    if (mapping.FarEndSegmentId > 0)
                    {
                        mapping.FarEndSegment = _segments.FirstOrDefault(s => s.Id == mapping.FarEndSegmentId);
                    }

                    // A mapping assigned to the current course counts as valid here, and any
                    // errors it carried are dropped.
                    if (mapping.AssignedCourseId != null && mapping.AssignedCourseId == ClientConstants.CurrentCourseId)
                    {
                        mapping.IsValidUnderCurrentConfig = true;
                        mapping.MappingErrors.Clear();
                    }
                }
                // Runs again now that mappings exist, because selecting a session earlier may have
                // found none to match.
                SetSerialConfig();
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex, "{0}|", nameof(PopulateSerialConfigs));
            }
        }

        /// <summary>
        /// Only acts for an existing session. It picks the mapping whose id matches the session's
        /// serial config for the current course. If none matches, or mappings are not loaded yet,
        /// SelectedCourseMapping becomes null.
        /// </summary>
        private void SetSerialConfig()
        {
            if (UseExistingSession && SelectedSession != null)
            {
                SelectedCourseMapping = AvailableCourseMappings
                    ?.FirstOrDefault(m => m.Id == SelectedSession.GetSerialCourseConfigId(ClientConstants.CurrentCourseId));
            }
        }

        private void ValidateCourseMapping()
        {
            // Cleared first so a previous error never outlives the condition that set it.
            _errorsContainer.ClearErrors(nameof(SelectedCourseMapping));
            // A mapping is required only on serial timers.
            if (IsSerial && SelectedCourseMapping == null)
            {
                _errorsContainer.SetErrors(nameof(SelectedCourseMapping),
                new List<ValidationResult>
                {
                    new ValidationResult(Resources.InvalidCourseMapping)
                });
            }
        }

        private void ValidatePoolSelection()
        {
            _errorsContainer.ClearErrors(nameof(SelectedLengthAndUnit));
            // A pool length is required only when creating a session and the length picker is
            // shown.
            if (CreateNewSession && ShowPoolLengthAndUnit)
            {
                if (SelectedLengthAndUnit == null)
                {
                    _errorsContainer.SetErrors(nameof(SelectedLengthAndUnit),
                        new List<ValidationResult>
                        {
                            new ValidationResult(Resources.SelectPoolLength)
                        });
                }
            }
        }

        private void ValidateSessionNumber()
        {
            // An existing session keeps its own number, so any earlier clash error is removed.
            if (UseExistingSession)
            {
                _errorsContainer.ClearErrors(nameof(SessionNumber));
                return;
            }

            // Checks the number against the chosen meet's sessions. With sessions 1 and 2, number
            // 2 sets the error and number 3 clears it.
            if (SelectedMeet?.Sessions != null && SelectedMeet.Sessions.Any(s => s.SessionNumber == SessionNumber))
            {
                _errorsContainer.SetErrors(nameof(SessionNumber),
                    new List<ValidationResult>
                    {
                        new ValidationResult(Resources.SessionAlreadyExists)
                    });
            }
            else
            {
                _errorsContainer.ClearErrors(nameof(SessionNumber));
            }
        }
    }
}
