/*
 * Runs a WPF dialog where the user picks an existing swim meet or defines a new one, and keeps a
 * shared CreateOrSelectSessionViewModel in step with that choice. Every property change goes
 * through OnPropertyChanged, which copies the meet's dates, selection and next session number into
 * the session view model, then recomputes IsOk with CanNewMeetNext and refreshes OkCommand.
 * InitSessionViewModel copies the current values across and subscribes to the session model's
 * changes, so Settings, Meets, the mode flags and the dates should be set before it is called.
 * Meets are shown through a default collection view, sorted newest first, with archived meets
 * hidden unless requested. On Ok, a first-time serial setup asks for confirmation when its course
 * mapping is missing or invalid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Data.Commands;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;

/// <summary>
/// Title, OkText, CancelText, CanEscape, IsOk, OkCommand, CancelCommand, SetProperty and
/// _errorsContainer come from the base class and are driven from here.
/// </summary>
public sealed class CreateOrSelectMeetViewModel : ConfirmationViewModelBindableBase
{
    /// <summary>
    /// Used only by Ok, to ask a yes/no question about an invalid course mapping.
    /// </summary>
    private readonly IDialogService _dialogService;
    private bool _createNewMeet;
    private DateTime? _endDate;
    private bool _exitInsteadOfCancel;
    private ICollectionView _filteredMeets;
    private bool _firstTime;
    private GoverningBody _governingBody;
    private bool _isArchived;
    private bool _isEditing;
    private bool _isSerial;
    private List<SwimMeet> _meets;
    private string _newMeetName;
    private SwimMeet _selectedMeet;
    /// <summary>
    /// Shared with the session step; most changes here are mirrored into it, and its own changes
    /// feed back into IsOk.
    /// </summary>
    private CreateOrSelectSessionViewModel _sessionViewModel;
    private SwimmingSettings _settings;
    private bool _showArchivedMeets;
    private bool _showCancelButton;
    private DateTime? _startDate;
    private bool _useExistingMeet;

    /// <summary>
    /// The handler is subscribed last because the StartDate and EndDate assignments would otherwise
    /// run OnPropertyChanged and reach SessionViewModel before _sessionViewModel is assigned.
    /// </summary>
    public CreateOrSelectMeetViewModel(CreateOrSelectSessionViewModel sessionVm, IDialogService dialogService)
    {
        StartDate = DateTime.Now;
        EndDate = DateTime.Now;
        Title = Resources.SelectCreateMeet;
        CanEscape = true;
        OkText = Resources.Ok;
        _sessionViewModel = sessionVm;
        _dialogService = dialogService;
        // NewMeetName is still null and UseExistingMeet is false, so the name starts flagged as
        // required.
        ValidateMeetName(nameof(NewMeetName), NewMeetName);
        PropertyChanged += OnPropertyChanged;
    }

    public bool CreateNewMeet
    {
        get => _createNewMeet;
        set => SetProperty(ref _createNewMeet, value);
    }

    public DateTime? EndDate
    {
        get => _endDate;
        set => SetProperty(ref _endDate, value);
    }

    public bool ExitInsteadOfCancel
    {
        get => _exitInsteadOfCancel;
        set => SetProperty(ref _exitInsteadOfCancel, value);
    }

    public ICollectionView FilteredMeets
    {
        get => _filteredMeets;
        set => SetProperty(ref _filteredMeets, value);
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

    public bool IsArchived
    {
        get => _isArchived;
        set => SetProperty(ref _isArchived, value);
    }

    public bool IsEditing
    {
        get => _isEditing;
        set => SetProperty(ref _isEditing, value);
    }

    public bool IsNotEditing => !_isEditing;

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

    public string NewMeetName
    {
        get => _newMeetName;
        set => SetProperty(ref _newMeetName, value);
    }

    public SwimMeet SelectedMeet
    {
        get => _selectedMeet;
        set => SetProperty(ref _selectedMeet, value);
    }

    public CreateOrSelectSessionViewModel SessionViewModel
    {
        get => _sessionViewModel;
        set => SetProperty(ref _sessionViewModel, value);
    }

    public SwimmingSettings Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

    public bool ShowArchivedMeets
    {
        get => _showArchivedMeets;
        set => SetProperty(ref _showArchivedMeets, value);
    }

    public bool ShowCancelButton
    {
        get => _showCancelButton;
        set => SetProperty(ref _showCancelButton, value);
    }

    public DateTime? StartDate
    {
        get => _startDate;
        // Keeps only the day and sets the time to noon, so 23:30 on a Local value such as
        // DateTime.Now becomes 12:00 the same day; ToLocalTime leaves Local values as they are but
        // shifts Unspecified ones as if they were UTC.
        set => SetProperty(ref _startDate,
            value?.Date.AddHours(12).ToLocalTime());
    }

    public bool UseExistingMeet
    {
        get => _useExistingMeet;
        set => SetProperty(ref _useExistingMeet, value);
    }

    /// <summary>
    /// Decides whether Ok may proceed; it is called after every change that could affect the
    /// session step or the meet choice.
    /// </summary>
    private bool CanNewMeetNext()
    {
        // Need to make sure the session modal is valid, or else we move down the path for creating a new meet and dismiss the validation errors for the session modal
        if (!IsEditing) // No need for this test if we're editing a meet - we're passing through the meet only, and no new session will be created
        {
            // The session check runs first, so an invalid session blocks Ok even when the meet
            // fields are complete.
            SessionViewModel.InvokeCanNextSessionNext(); // Evaluate the current validity of the current session data in the View Model
            if (!SessionViewModel.IsOk) // If there are errors, we can't proceed
                return false;
        }

        if (CreateNewMeet)
            return !string.IsNullOrWhiteSpace(NewMeetName) && StartDate.HasValue;
        return SelectedMeet != null;
    }

    /// <summary>
    /// The predicate casts each item to SwimMeet; a null filter shows archived and active meets
    /// alike.
    /// </summary>
    private void FilterMeets(ICollectionView cv)
    {
        if (!ShowArchivedMeets)
            cv.Filter = o => !((SwimMeet)o).IsArchived;
        else
            cv.Filter = null;
    }

    /// <summary>
    /// Copies this dialog's state into the session view model and resets it to a first session
    /// numbered 1, then adjusts for an existing meet or a new one.
    /// </summary>
    public void InitSessionViewModel()
    {
        _sessionViewModel.HideOkCancelButtons = true;
        _sessionViewModel.Settings = Settings;
        _sessionViewModel.Meets = Meets;
        _sessionViewModel.CreateNewMeet = CreateNewMeet;
        _sessionViewModel.UseExistingMeet = UseExistingMeet;
        _sessionViewModel.NewMeetName = NewMeetName;
        _sessionViewModel.GoverningBody = GoverningBody;
        _sessionViewModel.MeetStartDate = StartDate;
        _sessionViewModel.MeetEndDate = EndDate;
        _sessionViewModel.IsEditing = false;
        _sessionViewModel.FirstTime = FirstTime;
        _sessionViewModel.ShowCancelButton = false;
        _sessionViewModel.SessionNumber = 1;
        _sessionViewModel.ShowPoolLengthAndUnit = true;
        _sessionViewModel.MinSessionNumber = 1;

        if (UseExistingMeet)
        {
            _sessionViewModel.SelectedMeet = SelectedMeet;
            _sessionViewModel.MeetStartDate = _sessionViewModel.SelectedMeet?.StartDate;
            _sessionViewModel.MeetEndDate = _sessionViewModel.SelectedMeet?.EndDate;
            if (_sessionViewModel.SelectedMeet?.Sessions.Any() == true)
            {
                _sessionViewModel.UseExistingSession = true;
                _sessionViewModel.CreateNewSession = false;
                _sessionViewModel.CreateNewMeet = false;
                // The next session follows the highest existing number, so a meet whose sessions
                // are numbered 1, 2 and 4 gets 5 rather than 4.
                _sessionViewModel.MinSessionNumber = _sessionViewModel.SelectedMeet.Sessions.Max(s => s.SessionNumber) + 1;
                _sessionViewModel.SessionNumber = _sessionViewModel.MinSessionNumber;
                _sessionViewModel.SelectedSession = _sessionViewModel.SelectedMeet?.Sessions.FirstOrDefault();
                _sessionViewModel.InvokeCanNextSessionNext();
                IsOk = CanNewMeetNext();
            }
        }
        else if (_sessionViewModel.CreateNewMeet)
        {
            _sessionViewModel.CreateNewSession = true;
            _sessionViewModel.UseExistingSession = false;
        }

        if (IsSerial)
        {
            _sessionViewModel.IsSerial = true;
            _sessionViewModel.PopulateSerialConfigs();
        }

        // The session start is derived only when a meet start date exists.
        if (StartDate != null) _sessionViewModel.SessionStartDateTime = StartDate.Value.NextHour();
        // Every change in the session view model re-gates Ok here; each call of this method adds
        // another handler and none is removed.
        _sessionViewModel.PropertyChanged += (sender, args) =>
        {
            IsOk = CanNewMeetNext();
            OkCommand.RaiseCanExecuteChanged();
        };
        // Re-evaluates the session model once all values are copied, so IsOk reflects them.
        _sessionViewModel.InvokeCanNextSessionNext();
    }

    /// <summary>
    /// Only serial setups get the extra check; all other paths close through base.Ok unchanged.
    /// </summary>
    protected override async void Ok(object obj)
    {
        if (!IsSerial)
        {
            base.Ok(obj);
            return;
        }

        if (FirstTime && IsSerial)
            if (SessionViewModel.SelectedCourseMapping?.IsValidUnderCurrentConfig != true)
            {
                var sb = new StringBuilder();
                sb.AppendLine(Resources.InvalidCourseMapping);
                sb.AppendLine();
                // The mapping errors are listed only when a mapping exists to report them.
                if (SessionViewModel.SelectedCourseMapping != null)
                {
                    sb.AppendLine(SessionViewModel.SelectedCourseMapping.MappingErrorsString);
                    sb.AppendLine();
                }

                sb.AppendLine(Resources.DoYouWishToProceed);
                sb.AppendLine();
                // Answering no returns without calling base.Ok.
                if (await _dialogService.ShowYesNoQuestionAsync(sb.ToString()))
                    base.Ok(obj);
                return;
            }

        base.Ok(obj);
    }

    /// <summary>
    /// Handles this object's own property changes, including ones set inside this switch, so
    /// setting SelectedMeet here re-enters the SelectedMeet case.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case nameof(Meets):
                // Rebuilds the view over the new list, sorted by StartDate with the newest meet
                // first.
                FilteredMeets = CollectionViewSource.GetDefaultView(Meets);
                FilteredMeets.SortDescriptions.Clear();
                FilteredMeets.SortDescriptions.Add(new SortDescription("StartDate", ListSortDirection.Descending));
                FilterMeets(FilteredMeets);
                // CurrentItem is null when the list is empty or fully filtered, which leads to the
                // SelectedMeet null case.
                SelectedMeet = (SwimMeet)FilteredMeets.CurrentItem;
                break;
            case nameof(ShowArchivedMeets):
                FilterMeets(FilteredMeets);
                // After the filter changes, the first visible meet becomes the selection, so the
                // selection never points at a hidden archived meet.
                FilteredMeets.MoveCurrentToFirst();
                SelectedMeet = (SwimMeet)FilteredMeets.CurrentItem;
                break;
            case nameof(SelectedMeet):
                // With no meet, only validity is refreshed and the session model keeps its
                // previous dates.
                if (SelectedMeet == null)
                {
                    IsOk = CanNewMeetNext();
                    OkCommand.RaiseCanExecuteChanged();
                    break;
                }

                SessionViewModel.MeetStartDate = SelectedMeet.StartDate;
                SessionViewModel.MeetEndDate = SelectedMeet.EndDate;
                SessionViewModel.SessionStartDateTime = SelectedMeet.StartDate;
                SessionViewModel.Sessions = SelectedMeet.Sessions.ToList();
                if (SelectedMeet.Sessions.Any())
                {
                    // For example, sessions numbered up to 3 make 4 the lowest allowed number.
                    SessionViewModel.MinSessionNumber = SelectedMeet.Sessions.Max(s => s.SessionNumber) + 1;
                    SessionViewModel.SessionNumber = SessionViewModel.MinSessionNumber;
                    SessionViewModel.SelectedSession = SessionViewModel.Sessions.FirstOrDefault();
                }
                else
                {
                    // A meet with no sessions can only take a new session, numbered from 1.
                    SessionViewModel.MinSessionNumber = 1;
                    SessionViewModel.SessionNumber = 1;
                    SessionViewModel.CreateNewSession = true;
                }

                IsOk = CanNewMeetNext();
                OkCommand.RaiseCanExecuteChanged();
                break;
            case nameof(CreateNewMeet):
                SessionViewModel.CreateNewMeet = CreateNewMeet;
                // Switching to an existing meet copies the selected meet's dates and session
                // number; with no meet selected (an empty or fully archived list) the dates are
                // cleared.
                if (!CreateNewMeet)
                {
                    SessionViewModel.UseExistingMeet = true;
                    SessionViewModel.UseExistingSession = true;
                    SessionViewModel.NewMeetName = string.Empty;
                    SessionViewModel.SelectedMeet = SelectedMeet;
                    SessionViewModel.CreateNewSession = false;
                    SessionViewModel.MeetStartDate = SelectedMeet?.StartDate;
                    SessionViewModel.MeetEndDate = SelectedMeet?.EndDate;
                    SessionViewModel.SessionStartDateTime = SelectedMeet?.StartDate;
                    if (SelectedMeet?.Sessions.Any() == true)
                    {
                        SessionViewModel.MinSessionNumber = SelectedMeet.Sessions.Max(s => s.SessionNumber) + 1;
                        SessionViewModel.SessionNumber = SessionViewModel.MinSessionNumber;
                    }
                }
                else
                {
                    SessionViewModel.CreateNewSession = true;
                    SessionViewModel.NewMeetName = NewMeetName;
                    SessionViewModel.UseExistingSession = false;
                    SessionViewModel.UseExistingMeet = false;
                    SessionViewModel.SelectedMeet = null;
                    SessionViewModel.IsEditing = false;
                    SessionViewModel.MeetStartDate = StartDate;
                    SessionViewModel.MeetEndDate = EndDate;
                    SessionViewModel.SessionStartDateTime = StartDate;
                    SessionViewModel.SessionNumber = 1;
                    SessionViewModel.Sessions = new List<Session>();
                }

                // Switching modes changes whether a blank name counts as an error, so the name is
                // checked again.
                ValidateMeetName(nameof(NewMeetName), NewMeetName);
                IsOk = CanNewMeetNext();
                OkCommand.RaiseCanExecuteChanged();
                break;
            case nameof(StartDate):
                // Comparing nullable dates is false when either is null, so EndDate is moved only
                // when both are set; a start two days after the end pulls the end up to match,
                // which then runs the EndDate case.
                if (StartDate > EndDate) EndDate = StartDate;
                SessionViewModel.MeetStartDate = StartDate;
                SessionViewModel.SessionStartDateTime = StartDate;
                IsOk = CanNewMeetNext();
                OkCommand.RaiseCanExecuteChanged();
                break;
            case nameof(EndDate):
                // EndDate does not affect IsOk, so no re-evaluation happens here.
                SessionViewModel.MeetEndDate = EndDate;
                break;
            case nameof(NewMeetName):
                SessionViewModel.NewMeetName = NewMeetName;
                ValidateMeetName(nameof(NewMeetName), NewMeetName);
                IsOk = CanNewMeetNext();
                OkCommand.RaiseCanExecuteChanged();
                break;
            case nameof(UseExistingMeet):
                // Choosing an existing meet turns off CreateNewMeet, which runs that case;
                // clearing UseExistingMeet does not turn CreateNewMeet back on.
                if (UseExistingMeet) CreateNewMeet = false;
                ValidateMeetName(nameof(NewMeetName), NewMeetName);
                IsOk = CanNewMeetNext();
                OkCommand.RaiseCanExecuteChanged();
                break;
            case nameof(Settings):
                // Settings is read without a null check, so it must not be set to null.
                GoverningBody = Settings.GoverningBody;
                break;
            case nameof(IsEditing):
                if (IsEditing)
                {
                    Title = Resources.EditMeetSettings;
                    // Editing always goes through the new-meet path, and its Cancel button and
                    // Escape stay available.
                    CreateNewMeet = true;
                    ShowCancelButton = true;
                    CanEscape = true;
                }
                else
                {
                    Title = Resources.SelectCreateMeet;
                }

                break;
            case nameof(ExitInsteadOfCancel):
                if (ExitInsteadOfCancel)
                {
                    // Cancel now closes the main window; setting the flag back to false keeps this
                    // command and text.
                    CancelCommand = new DebouncedDelegateCommand(() =>
                    {
                        Application.Current.MainWindow.Close();
                    });
                    CancelText = Resources.Exit;
                }

                break;
        }
    }

    /// <summary>
    /// An existing meet clears the name error whatever the text; otherwise a blank or whitespace
    /// name gets the required-name error.
    /// </summary>
    private void ValidateMeetName(string propName, string value)
    {
        if (UseExistingMeet)
            _errorsContainer.ClearErrors(propName);
        else if (string.IsNullOrWhiteSpace(value))
            _errorsContainer
                .SetErrors(propName,
                    new List<ValidationResult>
                    {
                        new(Resources.MustEnterMeetName)
                    });
        else
            _errorsContainer.ClearErrors(propName);

        // Raised on every call so bound controls refresh even when the error state is unchanged.
        RaiseErrorsChanged(propName);
    }
}
