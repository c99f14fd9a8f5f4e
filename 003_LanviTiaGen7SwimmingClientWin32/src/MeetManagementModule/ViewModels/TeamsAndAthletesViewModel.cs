/*
 * Backs a screen that lists the teams of the current swim meet and the athletes of the selected
 * team, and adds, edits and deletes both through the timer client. The view model listens to its
 * own PropertyChanged event. Activation loads the meet from the session and then its teams, a new
 * SelectedTeam reloads the athletes, and a new SelectedAthlete refreshes command states. Each add,
 * edit or delete handler shows a dialog, calls the timer client, then reloads the affected list.
 * Reloaded lists and their freshly sorted views are swapped in on the UI thread through IExecute,
 * and errors are logged.
 */
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.Logging;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;

/// <summary>
/// IActiveAware lets the hosting Prism region set IsActive when this view becomes active or
/// inactive, and the IsActive setter raises IsActiveChanged.
/// </summary>
public sealed class TeamsAndAthletesViewModel : ModelBase, IActiveAware
{
    readonly IContainerProvider _containerProvider;
    readonly IDialogService _dialogService;
    readonly IEventAggregator _eventAggregator;
    readonly IExecute _execute;
    readonly ILogger _logger;
    private readonly ITimerClientManager _timerClientManager;
    private DelegateCommand _addAthleteCommand;
    private DelegateCommand _addTeamCommand;
    private ObservableCollection<Athlete> _athletes;
    private ICollectionView _athletesView;
    /// <summary>
    /// Stays null until the first activation sets it from the session. AddTeam, DeleteTeam and
    /// EditTeam pass it to RefreshTeamsAsync, which reads meet.Id.
    /// </summary>
    private SwimMeet _currentMeet;
    private DelegateCommand _deleteAthleteCommand;
    private DelegateCommand _deleteTeamCommand;
    private DelegateCommand _editAthleteCommand;
    private DelegateCommand _editTeamCommand;
    private bool _isActive;
    private Athlete _selectedAthlete = null;
    private Team _selectedTeam = null;
    private ObservableCollection<Team> _teams;
    private ICollectionView _teamsView;

    public TeamsAndAthletesViewModel(ITimerClientManager timerClientManager , IContainerProvider containerProvider ,
                                     IExecute execute , IDialogService dialogService , IEventAggregator eventAggregator , ILogger<TeamsAndAthletesViewModel> logger)
    {
        _timerClientManager = timerClientManager;
        _containerProvider = containerProvider;
        _execute = execute;
        _dialogService = dialogService;
        _eventAggregator = eventAggregator;
        _logger = logger;

        // This subscription is what drives loading: OnPropertyChanged reacts to IsActive,
        // SelectedTeam and SelectedAthlete.
        PropertyChanged += OnPropertyChanged;
    }

    public DelegateCommand AddAthleteCommand
    {
        // Commands are created on first read and then cached. Their can-execute predicates are
        // re-checked only when UpdateCommands calls RaiseCanExecuteChanged.
        get => _addAthleteCommand ?? ( _addAthleteCommand = new DelegateCommand(AddAthlete , CanAddAthlete) );
    }

    public DelegateCommand AddTeamCommand
    {
        // Built with no can-execute predicate, so this command is always enabled and
        // UpdateCommands leaves it out.
        get => _addTeamCommand ?? ( _addTeamCommand = new DelegateCommand(AddTeam) );
    }

    public ObservableCollection<Athlete> Athletes
    {
        get => _athletes;
        set => SetProperty(ref _athletes , value);
    }

    public ICollectionView AthletesView
    {
        get => _athletesView;
        set => SetProperty(ref _athletesView , value);
    }

    public DelegateCommand DeleteAthleteCommand
    {
        get => _deleteAthleteCommand ?? ( _deleteAthleteCommand = new DelegateCommand(DeleteAthlete , CanDeleteAthlete) );
    }

    public DelegateCommand DeleteTeamCommand
    {
        get => _deleteTeamCommand ?? ( _deleteTeamCommand = new DelegateCommand(DeleteTeam , CanDeleteTeam) );
    }

    public DelegateCommand EditAthleteCommand
    {
        get => _editAthleteCommand ?? ( _editAthleteCommand = new DelegateCommand(EditAthlete , CanEditAthlete) );
    }

    public DelegateCommand EditTeamCommand
    {
        get => _editTeamCommand ?? ( _editTeamCommand = new DelegateCommand(EditTeam , CanEditTeam) );
    }

    public string HeaderInfo => $"{Resources.Teams} {Resources.And} {Resources.Athletes}";

    public Athlete SelectedAthlete
    {
        get => _selectedAthlete;
        set => SetProperty(ref _selectedAthlete , value);
    }

    public Team SelectedTeam
    {
        get => _selectedTeam;
        set => SetProperty(ref _selectedTeam , value);
    }

    public ObservableCollection<Team> Teams
    {
        get => _teams;
        set => SetProperty(ref _teams , value);
    }

    public ICollectionView TeamsView
    {
        get => _teamsView;
        set => SetProperty(ref _teamsView , value);
    }

    /// <summary>
    /// Looked up on every access, so each call goes to whichever connection the manager reports as
    /// current at that moment.
    /// </summary>
    private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    public event EventHandler IsActiveChanged;

    public bool IsActive
    {
        get => _isActive;

        set => SetProperty(ref _isActive , value , () => IsActiveChanged?.Invoke(this , EventArgs.Empty));
    }

    private async void AddAthlete ()
    {
        // The dialog view model is constructed with false here and with true in EditAthlete. The
        // results carry the entered names and a Confirmed flag.
        var vm = new AddEditAthleteViewModel(false);
        var results = await _dialogService.ShowDialogFromViewModelAsync<AddEditAthleteViewModel>(vm);
        if ( results.Confirmed is false )
        {
            return;
        }

        try
        {
            // The new athlete is attached to the selected team; the command needs one selected.
            await TimerClient.AddAthleteAsync(new Athlete()
                                              {
                                                  FamilyName = results.FamilyName ,
                                                  GivenName = results.GivenName ,
                                                  Team = SelectedTeam
                                              } , SelectedTeam.Id);
            // The athlete list is reloaded from the timer and replaced, instead of the new item
            // being inserted locally.
            await RefreshAthletes(SelectedTeam);
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
        }
    }

    private async void AddTeam ()
    {
        var addEditTeamViewModel = new AddEditTeamViewModel(false);
        var results = await _dialogService.ShowDialogFromViewModelAsync<AddEditTeamViewModel>(addEditTeamViewModel);

        if ( results.Confirmed is false )
        {
            return;
        }

        try
        {
            // _currentMeet must have been set by an earlier activation. Otherwise reading its Id
            // throws, and the exception is logged below.
            await TimerClient.AddTeamAsync(new Team()
                                           {
                                               FullName = results.TeamName ,
                                               Abbreviation = results.TeamAbbrev
                                           } , _currentMeet.Id);
            await RefreshTeamsAsync(_currentMeet);
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
        }
    }

    private bool CanAddAthlete ()
    {
        return SelectedTeam != null;
    }

    private bool CanDeleteAthlete ()
    {
        return SelectedAthlete != null;
    }

    private bool CanDeleteTeam ()
    {
        return SelectedTeam != null;
    }

    private bool CanEditAthlete ()
    {
        return SelectedAthlete != null;
    }

    private bool CanEditTeam ()
    {
        return SelectedTeam != null;
    }

    /// <summary>
    /// Deletes only after a yes answer. Failures are logged and swallowed, as in the other
    /// handlers.
    /// </summary>
    private async void DeleteAthlete ()
    {
        if ( SelectedAthlete is null )
        {
            return;
        }

        try
        {
            var confirmed = await _dialogService.ShowYesNoQuestionAsync(string.Format(Resources.ConfirmAthleteDelete , SelectedAthlete.FormattedName));
            if ( confirmed is false )
            {
                return;
            }

            // After the removal, only the athletes of the still-selected team are reloaded; the
            // team list is left as it is.
            await TimerClient.RemoveAthleteAsync(SelectedAthlete.Id);
            await RefreshAthletes(SelectedTeam);
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
        }
    }

    private async void DeleteTeam ()
    {
        if ( SelectedTeam is null )
        {
            return;
        }

        try
        {
            var confirmed = await _dialogService.ShowYesNoQuestionAsync(string.Format(Resources.ConfirmTeamDelete , SelectedTeam.FullName));
            if ( confirmed is false )
            {
                return;
            }

            await TimerClient.RemoveTeamAsync(SelectedTeam.Id);
            // Deleting a team reloads the whole team list for the meet, which replaces both Teams
            // and TeamsView.
            await RefreshTeamsAsync(_currentMeet);
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
        }
    }

    /// <summary>
    /// SelectedAthlete is read before the dialog. With no athlete selected this throws inside the
    /// try block, and the exception is logged.
    /// </summary>
    private async void EditAthlete ()
    {
        // Set while the selected athlete holds an edit that the timer has not yet taken.
        Athlete edited = null;
        string familyName = null , givenName = null;
        try
        {
            var vm = new AddEditAthleteViewModel(true) { FamilyName = SelectedAthlete.FamilyName, GivenName = SelectedAthlete.GivenName };
            var results = await _dialogService.ShowDialogFromViewModelAsync<AddEditAthleteViewModel>(vm);
            if ( results.Confirmed is false )
            {
                return;
            }

            // The selected instance is changed before the server update; if the update fails, it
            // gets its stored name back.
            (edited , familyName , givenName) = (SelectedAthlete , SelectedAthlete.FamilyName , SelectedAthlete.GivenName);
            SelectedAthlete.FamilyName = results.FamilyName;
            SelectedAthlete.GivenName = results.GivenName;
            // ConfigureAwait(false) lets the rest of this method resume off the UI thread.
            // RefreshAthletes still sets Athletes through _execute.OnUIThread.
            await TimerClient.UpdateAthleteAsync(SelectedAthlete).ConfigureAwait(false);
            // Clearing edited marks the update as accepted, so a failure in the following refresh
            // does not roll the name back.
            edited = null;
            await RefreshAthletes(SelectedTeam).ConfigureAwait(false);
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
            if ( edited != null )
            {
                (edited.FamilyName , edited.GivenName) = (familyName , givenName);
            }
        }
    }

    private async void EditTeam ()
    {
        // The dialog opens pre-filled with the selected team's current name and abbreviation. It
        // is constructed with true here, as against false in AddTeam.
        var addEditTeamViewModel = new AddEditTeamViewModel(true) { TeamName = SelectedTeam.FullName , TeamAbbrev = SelectedTeam.Abbreviation };
        var results = await _dialogService.ShowDialogFromViewModelAsync<AddEditTeamViewModel>(addEditTeamViewModel);
        // Set while the selected team holds an edit that the timer has not yet taken.
        Team edited = null;
        string fullName = null , abbreviation = null;

        try
        {
            if ( results.Confirmed is false )
            {
                return;
            }

            // The selected team is changed in place before the server call. If the update fails,
            // it gets its stored name and abbreviation back.
            (edited , fullName , abbreviation) = (SelectedTeam , SelectedTeam.FullName , SelectedTeam.Abbreviation);
            SelectedTeam.FullName = results.TeamName;
            SelectedTeam.Abbreviation = results.TeamAbbrev;

            await TimerClient.UpdateTeamAsync(SelectedTeam);
            // From here on, a refresh failure leaves the new team values in place.
            edited = null;
            await RefreshTeamsAsync(_currentMeet);
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
            if ( edited != null )
            {
                (edited.FullName , edited.Abbreviation) = (fullName , abbreviation);
            }
        }
    }

    /// <summary>
    /// Async void event handler. Everything runs inside try, so an exception that RefreshAthletes
    /// or RefreshTeamsAsync logs and rethrows is caught and logged again here instead of escaping.
    /// </summary>
    private async void OnPropertyChanged (object sender , PropertyChangedEventArgs e)
    {
        try
        {
            switch (e.PropertyName)
            {
                case nameof(IsActive):
                    // Deactivation does nothing. Every activation reloads, so returning to this
                    // page fetches the teams from the timer again.
                    if ( !IsActive )
                    {
                        break;
                    }

                    _eventAggregator.GetEvent<CurrentMeetMgmtPageChangedEvent>().Publish(HeaderInfo);
                    // The session is resolved from the container under the
                    // ClientConstants.CurrentSession name on each activation, so the meet is read
                    // anew every time.
                    _currentMeet = _containerProvider.Resolve<Session>(ClientConstants.CurrentSession).SwimMeet;
                    await RefreshTeamsAsync(_currentMeet);
                    UpdateCommands();
                    break;

                case nameof(SelectedTeam):
                    // A null team, meaning none is selected, yields an empty athlete list rather
                    // than a server call.
                    await RefreshAthletes(SelectedTeam);
                    break;

                case nameof(SelectedAthlete):
                    UpdateCommands();
                    break;
            }
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
        }
    }

    public async Task RefreshAthletes (Team team)
    {
        try
        {
            // Example: with team null, Athletes becomes an empty collection and AthletesView an
            // empty view sorted by FamilyName.
            var athletes = team is null ? new List<Athlete>() : await TimerClient.GetAthletesForTeamAsync(team.Id);

            // The collection and the view are replaced together on the UI thread. SetAthleteSort
            // builds the view from the new Athletes, so it must run after that assignment.
            _execute.OnUIThread(() =>
            {
                Athletes = athletes.ToObservableCollection();
                SetAthleteSort(nameof(Athlete.FamilyName) , true , true);
            });
            // UpdateCommands runs here only when loading succeeds; RefreshTeamsAsync calls it in
            // finally instead.
            UpdateCommands();
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
            throw;
        }
    }

    public async Task RefreshTeamsAsync (SwimMeet meet)
    {
        try
        {
            // The second argument is the name of Team.Athletes, passed as a string.
            var teams = await TimerClient.GetTeamsForMeetAsync(meet.Id , nameof(Team.Athletes));

            _execute.OnUIThread(() =>
            {
                Teams = teams.ToObservableCollection();
                SetTeamSort(nameof(Team.Abbreviation) , true , true);
            });
        }
        catch ( Exception ex )
        {
            _logger.LogErrorWithCallerName(ex , "{0}|");
            throw;
        }
        finally
        {
            // Runs on success and failure alike, so command states are refreshed even when the
            // load throws.
            UpdateCommands();
        }
    }

    /// <summary>
    /// Replaces any existing sort with a single sort on property. With createNewView false the
    /// current AthletesView is reused, so it must already exist; with true a new view is built from
    /// the current Athletes. Example: SetAthleteSort("GivenName", false) re-sorts the athletes on
    /// screen by given name, descending.
    /// </summary>
    public void SetAthleteSort (string property , bool isAscending , bool createNewView = false)
    {
        if ( createNewView )
        {
            AthletesView = Athletes.ToListCollectionView();
        }

        AthletesView.SortDescriptions.Clear();
        AthletesView.SortDescriptions.Add(new SortDescription(property , isAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
    }

    /// <summary>
    /// Works like SetAthleteSort but on Teams and TeamsView. RefreshTeamsAsync uses it to sort by
    /// Abbreviation, ascending, in a new view.
    /// </summary>
    public void SetTeamSort (string property , bool isAscending , bool createNewView = false)
    {
        if ( createNewView )
        {
            TeamsView = Teams.ToListCollectionView();
        }

        TeamsView.SortDescriptions.Clear();
        TeamsView.SortDescriptions.Add(new SortDescription(property , isAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
    }

    /// <summary>
    /// Raises the events on the UI thread because callers may run elsewhere, for example
    /// RefreshAthletes when EditAthlete reaches it after ConfigureAwait(false).
    /// </summary>
    private void UpdateCommands ()
    {
        _execute.OnUIThread(() =>
        {
            AddAthleteCommand.RaiseCanExecuteChanged();
            EditTeamCommand.RaiseCanExecuteChanged();
            EditAthleteCommand.RaiseCanExecuteChanged();
            DeleteAthleteCommand.RaiseCanExecuteChanged();
            DeleteTeamCommand.RaiseCanExecuteChanged();
        });
    }
}
