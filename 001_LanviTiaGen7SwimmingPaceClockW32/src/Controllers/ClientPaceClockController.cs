/*
 * Client-side controller that keeps a pace clock workout in step with a timer server. UI actions
 * become request objects sent through whichever IPaceClockTimerClient connection the manager holds
 * at that moment, and each workout or group edit is followed by a fresh fetch that replaces
 * CurrentWorkout. Server pushes arrive through the event aggregator on the UI thread: status
 * updates are merged into the loaded workout's groups, or trigger a reload when the server has
 * switched to another workout. Replacing CurrentWorkout moves the Groups.ItemChanged subscription,
 * so state or set changes on groups raise CurrentWorkoutUpdated and requery the start and stop
 * commands. Most methods log failures through an exception filter that lets the exception keep
 * propagating.
 */
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Controls;
using LanviTia.WpfHelpers.Data;
using Prism.Commands;
using Prism.Events;
using System.Linq;
using LanviTia.CommonData.BaseClasses;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;

namespace LanviTia.Gen7.Swimming.PaceClockW32.Controllers;

public sealed class ClientPaceClockController : ModelBase
{
    private readonly IDialogService _dialogService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<ClientPaceClockController> _logger;
    private readonly ITimerClientManager _timerClientManager;

    public ClientPaceClockController(IEventAggregator eventAggregator, ITimerClientManager timerClientManager,
        IDialogService dialogService, ILogger<ClientPaceClockController> logger)
    {
        _eventAggregator = eventAggregator;
        _timerClientManager = timerClientManager;
        _dialogService = dialogService;
        _logger = logger;

        // ThreadOption.UIThread makes both handlers run on the UI thread, so they can touch bound
        // workout and group objects directly.
        _eventAggregator.GetEvent<PaceClockWorkoutStatusChangedEvent>()
            .Subscribe(OnWorkoutStatusChanged, ThreadOption.UIThread);
        _eventAggregator.GetEvent<PaceClockNewDataLoadedEvent>()
            .Subscribe(PaceClockNewDataLoaded, ThreadOption.UIThread);

        PropertyChanged += OnPropertyChanged;
    }

    /// <summary>
    /// Resolved again on every access, so each call uses whatever connection the manager holds at
    /// that moment rather than one captured at construction.
    /// </summary>
    private IPaceClockTimerClient PaceClockTimerClient =>
        _timerClientManager.GetCurrentConnection<IPaceClockTimerClient>();

    private PaceClockWorkout _currentWorkout;


    private DelegateCommand _startAllGroupsCommand;

    public DelegateCommand StartAllGroupsCommand
    {
        // Created lazily on first read, and the same instance is returned afterwards so
        // RaiseCanExecuteChanged reaches the command the UI is bound to.
        get => _startAllGroupsCommand ?? (_startAllGroupsCommand = new DelegateCommand(StartAllGroups));
    }

    private DelegateCommand _stopAllGroupsCommand;

    public DelegateCommand StopAllGroupsCommand
    {
        get => _stopAllGroupsCommand ?? (_stopAllGroupsCommand = new DelegateCommand(StopAllGroups));
    }

    /// <summary>
    /// Raised with the current workout's Id when a group's WorkoutGroupState or CurrentSet changes.
    /// </summary>
    public EventHandler<int> CurrentWorkoutUpdated;

    public PaceClockWorkout CurrentWorkout
    {
        get => _currentWorkout;
        set
        {
            // Assigning the same reference again is a no-op, so no resubscription happens and no
            // PropertyChanged is raised.
            if (value == _currentWorkout)
            {
                return;
            }

            if (_currentWorkout != null)
            {
                // Detach from the old workout before swapping, otherwise its groups would keep
                // firing GroupsOnItemChanged after it has been replaced.
                _currentWorkout.Groups.ItemChanged -= GroupsOnItemChanged;
            }

            _currentWorkout = value;

            if (_currentWorkout != null)
            {
                _currentWorkout.Groups.ItemChanged += GroupsOnItemChanged;
            }

            RaisePropertyChanged(nameof(CurrentWorkout));
        }
    }

    public async Task AddGroup(PaceClockWorkoutGroup groupData)
    {
        try
        {
            // Requires CurrentWorkout to be set; the group is added to that workout, then the
            // whole workout is fetched again so local data matches the server.
            var request = new PaceClockAddGroupRequest(CurrentWorkout.Id, groupData);
            await PaceClockTimerClient.PaceClockAddGroupAsync(request);
            var getRequest = new PaceClockGetWorkoutRequest(CurrentWorkout.Id);
            CurrentWorkout = await PaceClockTimerClient.PaceClockGetWorkoutAsync(getRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }

    /// <summary>
    /// Returns the int the timer client gives back for the created workout; CurrentWorkout is left
    /// unchanged.
    /// </summary>
    public async Task<int> AddWorkout(string description, DateTime workoutDate)
    {
        try
        {
            var request = new PaceClockCreateNewWorkoutRequest(description, workoutDate);

            return await PaceClockTimerClient.PaceClockCreateNewWorkoutAsync(request);
        }
        catch (Exception e) when (LogException(e))
        {
            // throw it, we want it to bubble up
            throw;
        }
    }

    /// <summary>
    /// Only sends the request; the local group changes when the server's status push reaches
    /// OnWorkoutStatusChanged.
    /// </summary>
    public async void AdvanceGroupSet(PaceClockWorkoutGroup paceClockWorkoutGroup)
    {
        try
        {
            var groupRequest = new PaceClockAdvanceSetRequest(paceClockWorkoutGroup.Id);
            await PaceClockTimerClient.PaceClockAdvanceSetAsync(groupRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }

    public async void DeleteGroup(PaceClockWorkoutGroup groupData)
    {
        try
        {
            var request = new PaceClockDeleteGroupRequest(groupData.Id);
            await PaceClockTimerClient.PaceClockDeleteGroupAsync(request);
            // The group list is reloaded from the server instead of removing the group locally.
            var getRequest = new PaceClockGetWorkoutRequest(CurrentWorkout.Id);
            CurrentWorkout = await PaceClockTimerClient.PaceClockGetWorkoutAsync(getRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }

    /// <summary>
    /// CurrentWorkout is not cleared or refetched here, even if the deleted workout is the loaded
    /// one.
    /// </summary>
    public async void DeleteWorkout(PaceClockWorkout selectedWorkout)
    {
        try
        {
            var deleteRequest = new PaceClockDeleteWorkoutRequest(selectedWorkout.Id);
            await PaceClockTimerClient.PaceClockDeleteWorkoutAsync(deleteRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }

    public async Task<int> GetCurrentWorkout()
    {
        try
        {
            return await PaceClockTimerClient.PaceClockGetCurrentWorkoutIdAsync();
        }
        catch (Exception e) when (LogException(e))
        {
            // throw it, we want it to bubble up
            throw;
        }
    }

    private void GroupsOnItemChanged(object? sender, ItemChangedEventArgs itemChangedEventArgs)
    {
        // Only these two property names matter; other group property changes do not notify
        // listeners or requery the commands.
        if (itemChangedEventArgs.PropertyName == "WorkoutGroupState" || itemChangedEventArgs.PropertyName == "CurrentSet")
        {
            CurrentWorkoutUpdated?.Invoke(this, CurrentWorkout.Id);
            StartAllGroupsCommand.RaiseCanExecuteChanged();
            StopAllGroupsCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Not async, so the try block only covers exceptions raised while building the request or
    /// starting the call; a fault inside the returned task reaches the awaiting caller without
    /// being logged here.
    /// </summary>
    public Task<bool> LinkToServer()
    {
        try
        {
            var linkServerRequest = new PaceClockEnableDisableRequest(true);

            return PaceClockTimerClient.PaceClockEnableDisableAsync(linkServerRequest);
        }
        catch (Exception e) when (LogException(e))
        {
            // throw it, we want it to bubble up
            throw;
        }
    }

    /// <summary>
    /// Used as an exception filter: it logs with the calling method's name, then returns
    /// shouldCatch. With the default false the catch block never runs and the exception continues
    /// to the caller; only StartAllGroups and StopAllGroups pass true, so only they swallow
    /// failures.
    /// </summary>
    private bool LogException(Exception e, bool shouldCatch = false,
        [CallerMemberName] string? memberName = null)
    {
        _logger.LogErrorWithCallerName(e, "{0}", memberName);
        return shouldCatch;
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs? propertyChangedEventArgs)
    {
    }

    private async void OnWorkoutStatusChanged(PaceClockWorkoutStatus status)
    {
        // Status pushes are ignored until a workout has been loaded locally.
        if (CurrentWorkout == null)
        {
            return;
        }

        try
        {
            // When the server reports a different workout, load that one with pushToServer false,
            // so the change is not sent back to the server, and skip merging group data that
            // belongs to another workout.
            if (status.CurrentWorkoutId != CurrentWorkout.Id)
            {
                await SetCurrentWorkout(status.CurrentWorkoutId, false);
                return;
            }

            foreach (var group in status.GroupStatus)
            {
                // find the group in our data
                var activeGroup = CurrentWorkout.Groups.FirstOrDefault(g => g.Id == group.GroupId);
                // Groups the server reports that are not in the local workout are skipped.
                if (activeGroup == null)
                {
                    continue;
                }


                activeGroup.WorkoutGroupState = group.WorkoutGroupState;
                
                // A completed group has no active set, so every current-set field is cleared;
                // CurrentSetTime and CurrentSetMaxTime keep their last values.
                if (activeGroup.WorkoutGroupState == PaceClockWorkoutGroupState.Complete)
                {
                    activeGroup.CurrentSet = null;
                    activeGroup.CurrentSetId = null;
                    activeGroup.CurrentRepCount = null;
                    activeGroup.CurrentSetTotalReps = null;
                }
                else
                {
                    activeGroup.CurrentRepCount = group.CurrentRepCount;
                    // A missing time from the server becomes the type's default value rather than
                    // null.
                    activeGroup.CurrentSetTime = group.CurrentTime ?? default;
                    activeGroup.CurrentSetId = group.CurrentSetId;

                    var set = activeGroup.Sets.FirstOrDefault(s => s.Id == group.CurrentSetId);
                    activeGroup.CurrentSet = set;

                    // If no local set matches CurrentSetId, CurrentSet becomes null but
                    // CurrentSetTotalReps and CurrentSetMaxTime keep their previous values.
                    if (set != null)
                    {
                        // Rest sets show no rep progress or max time. For example, a non-rest set
                        // with RepCount 10 and rep count 3 from the server gives 3 of 10; a rest
                        // set nulls all three fields.
                        activeGroup.CurrentRepCount = set.IsRestSet ? null : activeGroup.CurrentRepCount;
                        activeGroup.CurrentSetTotalReps = set.IsRestSet ? null : set.RepCount;
                        activeGroup.CurrentSetMaxTime = set.IsRestSet ? null : set.SetTime;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Unlike the other handlers, this one logs and swallows, so one bad status push does
            // not escape the UI-thread event callback.
            _logger.LogErrorWithCallerName(e, "{0}|", nameof(OnWorkoutStatusChanged));
        }
    }

    private async void PaceClockNewDataLoaded(PaceClockNewDataInfo obj)
    {
        // The payload is ignored; the user only gets a notice that new data arrived.
        await _dialogService.ShowMessageAsync(Resources.NewPaceClockData);
    }

    public async void ReverseGroupSet(PaceClockWorkoutGroup paceClockWorkoutGroup)
    {
        try
        {
            var groupRequest = new PaceClockReverseSetRequest(paceClockWorkoutGroup.Id);
            await PaceClockTimerClient.PaceClockReverseSetAsync(groupRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }

    public async Task SetCurrentWorkout(int workoutId, bool pushToServer)
    {
        try
        {
            var loadRequest = new PaceClockLoadWorkoutRequest(workoutId, pushToServer);
            // Load first so the server switches workouts, then fetch the full workout to replace
            // the local copy; pushToServer is passed through to the load request unchanged.
            await PaceClockTimerClient.PaceClockLoadWorkoutAsync(loadRequest);
            var getRequest = new PaceClockGetWorkoutRequest(workoutId);
            CurrentWorkout = await PaceClockTimerClient.PaceClockGetWorkoutAsync(getRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }


    private async void StartAllGroups()
    {
        try
        {
            // Sends an empty group id list, unlike StartStopGroup, which sends a single id.
            var request = new PaceClockStartGroupsRequest([]);
            await PaceClockTimerClient.PaceClockStartGroupsAsync(request);
        }
        catch (Exception e) when (LogException(e, true))
        { }
    }

    public async void StartStopGroup(PaceClockWorkoutGroup paceClockWorkoutGroup)
    {
        try
        {
            // The choice rests on the local state: a Playing group is stopped, and any other
            // state, Complete included, sends a start request.
            if (paceClockWorkoutGroup.WorkoutGroupState == PaceClockWorkoutGroupState.Playing)
            {
                var request = new PaceClockStopGroupsRequest([paceClockWorkoutGroup.Id]);
                await PaceClockTimerClient.PaceClockStopGroupsAsync(request);
            }
            else
            {
                var request = new PaceClockStartGroupsRequest([paceClockWorkoutGroup.Id]);
                await PaceClockTimerClient.PaceClockStartGroupsAsync(request);
            }
        }
        catch (Exception e) when (LogException(e))
        { }
    }

    private async void StopAllGroups()
    {
        try
        {
            var request = new PaceClockStopGroupsRequest([]);
            await PaceClockTimerClient.PaceClockStopGroupsAsync(request);
        }
        catch (Exception e) when (LogException(e, true))
        { }
    }

    public Task<bool> UnlinkFromServer()
    {
        try
        {
            var serverLinkRequest = new PaceClockEnableDisableRequest(false);
            // As in LinkToServer, only synchronous failures are logged; the task itself is
            // returned unawaited.
            return PaceClockTimerClient.PaceClockEnableDisableAsync(serverLinkRequest);
        }
        catch (Exception e) when (LogException(e))
        {
            // throw it, we want it to bubble up
            throw;
        }
    }

    public async void UpdateCurrentWorkout(string description, DateTime startDate)
    {
        try
        {
            // Requires a loaded workout; after the update the workout is refetched so the new
            // description and date come from the server.
            var updateRequest =
                new PaceClockUpdateWorkoutRequest(CurrentWorkout.Id, description, startDate);
            await PaceClockTimerClient.PaceClockUpdateWorkoutAsync(updateRequest);
            var getRequest = new PaceClockGetWorkoutRequest(CurrentWorkout.Id);
            CurrentWorkout = await PaceClockTimerClient.PaceClockGetWorkoutAsync(getRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }

    public async void UpdateGroup(PaceClockWorkoutGroup groupData)
    {
        try
        {
            // The group is sent together with the current workout's Id, and the reloaded workout
            // replaces the local one, which moves the ItemChanged subscription to its groups.
            var request = new PaceClockUpdateGroupRequest(CurrentWorkout.Id, groupData);
            await PaceClockTimerClient.PaceClockUpdateGroupAsync(request);
            var getRequest = new PaceClockGetWorkoutRequest(CurrentWorkout.Id);
            CurrentWorkout = await PaceClockTimerClient.PaceClockGetWorkoutAsync(getRequest);
        }
        catch (Exception e) when (LogException(e))
        { }
    }
}
