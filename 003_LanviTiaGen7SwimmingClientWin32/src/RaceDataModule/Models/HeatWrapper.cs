/*
 * Wraps a swim heat for the race data view, pairing it with its event and one LaneWrapper per
 * lane. PopulateHeatData reloads the heat, its lanes and their split times through the current
 * timer connection, attaches the event, and rebuilds LaneWrappers as a header row followed by the
 * heat's lanes. While this runs, the view model shows its loading view, then switches back to the
 * race view. Lanes whose backup time needs attention are flagged along the way. Dispose only marks
 * the object as disposed.
 */
using System.Collections.ObjectModel;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon;
using LanviTia.Gen7.Swimming.WpfCommon.Extensions;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Helpers;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Models;

public class HeatWrapper : ModelBase, IDisposable
{
    private readonly IContainerProvider _containerProvider;

    readonly Execute _execute = new();
    private readonly IDialogService _dialogService;
    private readonly ITimerClientManager _timerClientManager;

    private bool _disposed;

    private SwimHeat _heat;

    private ObservableCollection<LaneWrapper> _laneWrappers;
    private SwimEvent _swimEvent;
    

    public HeatWrapper(SwimHeat heat, IContainerProvider containerProvider, ITimerClientManager timerClientManager,
        IDialogService dialogService)
    {
        _containerProvider = containerProvider;
        _timerClientManager = timerClientManager;
        _heat = heat;
        _dialogService = dialogService;
        _swimEvent = _heat.SwimEvent;
    }

    public SwimHeat Heat
    {
        get => _heat;
        set => SetProperty(ref _heat, value);
    }

    public ObservableCollection<LaneWrapper> LaneWrappers
    {
        // Created on first read, so bindings and Clear never see null.
        get => _laneWrappers ??= new ObservableCollection<LaneWrapper>();
        set => SetProperty(ref _laneWrappers, value);
    }

    public string NumberDescriptionRoundRaceNumber
    {
        get
        {
            if (SwimEvent != null && Heat != null)
                return $"{SwimEvent.NumberDescriptionAndRound} #{Heat.RaceNumber}";

            // Fallback text while either the event or the heat is missing.
            return "Event";
        }
    }


    public SwimEvent SwimEvent
    {
        get => _swimEvent;
        set => SetProperty(ref _swimEvent, value);
    }

    /// <summary>
    /// Looked up on every access, so calls go to whichever connection is current at that moment.
    /// </summary>
    private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    #region IDisposable Support

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Closes the backup popups for all lanes
    /// </summary>
    public void ClosePopups()
    {
        foreach (var l in LaneWrappers) l.FinalTimeBackupPopupOpen = false;
    }

    private void Dispose(bool disposing)
    {
        if (_disposed) return;

        // No resources are held, so disposing only sets the flag; the finalizer path passes false
        // and changes nothing.
        if (disposing) _disposed = true;
    }

    ~HeatWrapper()
    {
        Dispose(false);
    }

    #endregion

    /// <summary>
    ///     Updates the heat to populate the lane wrappers
    /// </summary>
    /// <param name="newHeat">The heat to use</param>
    public async Task PopulateHeatData(SwimHeat newHeat, IDictionary<int, Team> teamsDictionary,
        IDictionary<int, Athlete> athletesDictionary, RaceDataViewModel raceDataViewModel)
    {
        // Moves onto the UI thread before changing a property the view is bound to.
        await UiThreadAwaiter.Thread;
        raceDataViewModel.RaceDataDetailsView = RaceDataDetailsView.Loading;

        // The include path "Lanes.SplitTimes" loads the lanes and their splits with the heat.
        Heat = await TimerClient.GetSwimHeatAsync(newHeat.Id, nameof(SwimHeat.Lanes) + '.' + nameof(Lane.SplitTimes));

        Heat.SwimEvent = await TimerClient.GetSwimEventAsync(newHeat.SwimEventId);
        // The session comes from the view model's selection, not from the server reply.
        Heat.SwimEvent.Session = raceDataViewModel.SelectedSession;
        // The header follows the heat shown.
        SwimEvent = Heat.SwimEvent;
        RaisePropertyChanged(nameof(NumberDescriptionRoundRaceNumber));

        LaneWrappers.Clear();

        var headerLaneWrapper = _containerProvider.Resolve<LaneWrapper>();
        // Synthetic header row with lane number -1; it collects one split per distinct length to
        // act as column headings.
        headerLaneWrapper.Lane = new Lane(-1)
        {
            SwimHeat = Heat,
            IsActive = true
        };
        LaneWrappers.Add(headerLaneWrapper);

        foreach (var lane in Heat.Lanes)
        {
            lane.SwimHeat = Heat;
            var laneWrapper = _containerProvider.Resolve<LaneWrapper>();
            laneWrapper.Lane = lane;
            LaneWrappers.Add(laneWrapper);
        }

        foreach (var laneWrapper in LaneWrappers)
        {
            var lane = laneWrapper.Lane;

            // The header row has no times of its own.
            if (lane.LaneNumber == -1)
                continue;

            if (lane.OfficialFinishTime.HasValue && lane.CalculatedBackupTime.HasValue)
            {
                // Flags lanes where the two times differ by at least the interval in either
                // direction, e.g. interval 0.5 s, official 30.20, backup 30.80: difference 0.60 ≥
                // 0.5, so flagged. A zero or negative interval turns this comparison off.
                if (Heat.BackupComparisonInterval > TimeSpan.Zero &&
                    (lane.OfficialFinishTime.Value - lane.CalculatedBackupTime.Value).Duration() >=
                    Heat.BackupComparisonInterval)
                    laneWrapper.IsBackupFlagged = true;
            }

            else if (lane.CalculatedBackupTime.HasValue && !lane.OfficialFinishTime.HasValue)
            {
                // A backup time with no official time is flagged regardless of the interval.
                laneWrapper.IsBackupFlagged = true;
            }

            foreach (var splitTime in lane.SplitTimes)
            {
                // A header split is added only for a length not yet present, and its Lane points
                // at the first lane found with that length.
                if (headerLaneWrapper.Lane.SplitTimes.All(s => s.Length != splitTime.Length))
                    headerLaneWrapper.Lane.SplitTimes.Add(new SplitTime
                        { Length = splitTime.Length, Lane = lane });
                splitTime.Lane = lane;
            }
        }


        // Returns to the UI thread after the fetches before switching the view back.
        await UiThreadAwaiter.Thread;
        raceDataViewModel.RaceDataDetailsView = RaceDataDetailsView.Race;
    }
}
