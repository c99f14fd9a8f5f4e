/*
 * Wraps one Lane so its race result can be shown and edited, with toggle commands for
 * disqualification, no-show and exhibition, a final-time edit dialog and a backup-time popup.
 * Assigning Lane refreshes the toggle button captions and rebuilds the filtered split list. Every
 * command sends a request for the lane's heat and id to the current swimming timer connection
 * rather than altering Lane itself. OpenPopup fills in the backup presence and discard flags from
 * Lane before the promote and discard commands use them.
 */
using System.Windows.Data;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Data;
using Prism.Commands;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Models;

public class LaneWrapper : ModelBase
{
    #region Fields

    private readonly IContainerProvider _containerProvider;
    private readonly IDialogService _dialogService;
    private readonly ITimerClientManager _timerClientManager;

    private bool _backupAPresent;
    private bool _backupBPresent;
    private bool _backupCPresent;
    /// <summary>
    /// True when at least one of the three backup times exists; it is the CanExecute condition for
    /// PromoteBackupTimeCommand.
    /// </summary>
    private bool _canUseCalculatedBackup;
    private bool _discardBackupA;
    private bool _discardBackupB;
    private bool _discardBackupC;
    private string _dqButtonString;
    private DelegateCommand? _dqCommand;
    private DelegateCommand? _editFinishTimeCommand;
    private string _exhibitionButtonString;
    private DelegateCommand? _exhibitionCommand;
    private ListCollectionView? _filteredSplits;
    private bool _finalTimeBackupPopupOpen;
    private bool _isBackupFlagged;
    private Lane _lane;
    private string _noShowButtonString;
    private DelegateCommand? _noShowCommand;
    private DelegateCommand? _openPopupCommand;
    private DelegateCommand? _promoteBackupTimeCommand;
    private DelegateCommand? _restorePadTimeCommand;
    private DelegateCommand? _updateBackupDiscardsCommand;

    #endregion Fields

    #region Constructors

    public LaneWrapper(IContainerProvider containerProvider, ITimerClientManager timerClientManager,
        IDialogService dialogService)
    {
        _containerProvider = containerProvider;
        _timerClientManager = timerClientManager;
        _dialogService = dialogService;

        if (Lane is not null)
        {
            DqButtonString = Lane.IsDisqualified ? Resources.RemoveDQ : Resources.DQ;
            NoShowButtonString = Lane.IsNoShow ? Resources.RemoveNoShow : Resources.NoShow;
            ExhibitionButtonString =
                Lane.IsExhibition ? Resources.RemoveExhibition : Resources.Exhibition;
        }
    }

    #endregion Constructors

    #region Properties

    public bool BackupAPresent
    {
        get => _backupAPresent;
        set => SetProperty(ref _backupAPresent, value);
    }

    public bool BackupBPresent
    {
        get => _backupBPresent;
        set => SetProperty(ref _backupBPresent, value);
    }

    public bool BackupCPresent
    {
        get => _backupCPresent;
        set => SetProperty(ref _backupCPresent, value);
    }

    public bool CanUseCalculatedBackup
    {
        get => _canUseCalculatedBackup;
        set => SetProperty(ref _canUseCalculatedBackup, value);
    }

    public bool DiscardBackupA
    {
        get => _discardBackupA;
        set => SetProperty(ref _discardBackupA, value);
    }

    public bool DiscardBackupB
    {
        get => _discardBackupB;
        set => SetProperty(ref _discardBackupB, value);
    }

    public bool DiscardBackupC
    {
        get => _discardBackupC;
        set => SetProperty(ref _discardBackupC, value);
    }

    /// <summary>
    /// When the heat's FirstLane is One, the stored number is shown one lower, so lane 5 displays
    /// as 4; otherwise the stored number is shown unchanged.
    /// </summary>
    public int DisplayLaneNumber => Lane.SwimHeat.FirstLane == FirstLane.One ? Lane.LaneNumber - 1 : Lane.LaneNumber;

    public string DqButtonString
    {
        get => _dqButtonString;
        set => SetProperty(ref _dqButtonString, value);
    }

    /// <summary>
    /// Each command is created on first read and then cached in its field, so later reads return
    /// the same instance.
    /// </summary>
    public DelegateCommand DqCommand => _dqCommand ?? (_dqCommand = new DelegateCommand(Disqualify));

    public DelegateCommand EditFinishTimeCommand =>
        _editFinishTimeCommand ?? (_editFinishTimeCommand = new DelegateCommand(EditFinishTime));

    public string ExhibitionButtonString
    {
        get => _exhibitionButtonString;
        set => SetProperty(ref _exhibitionButtonString, value);
    }

    public DelegateCommand ExhibitionCommand =>
        _exhibitionCommand ?? (_exhibitionCommand = new DelegateCommand(Exhibition));

    public ListCollectionView? FilteredSplits
    {
        get => _filteredSplits;
        set => SetProperty(ref _filteredSplits, value);
    }

    public bool FinalTimeBackupPopupOpen
    {
        get => _finalTimeBackupPopupOpen;
        set => SetProperty(ref _finalTimeBackupPopupOpen, value);
    }

    public bool IsBackupFlagged
    {
        get => _isBackupFlagged;
        set => SetProperty(ref _isBackupFlagged, value);
    }

    public Lane Lane
    {
        get => _lane;
        set
        {
            // Reassigning the same instance returns early, so the split view is not rebuilt
            // needlessly.
            if (value == _lane)
            {
                return;
            }

            SetProperty(ref _lane, value);

            // Assigning null updates the property but leaves the previous captions and
            // FilteredSplits in place.
            if (Lane is not null)
            {
                // Captions show the action the button will perform: a disqualified lane shows the
                // remove text, otherwise the plain DQ text.
                DqButtonString = Lane.IsDisqualified ? Resources.RemoveDQ : Resources.DQ;
                NoShowButtonString = Lane.IsNoShow ? Resources.RemoveNoShow : Resources.NoShow;
                ExhibitionButtonString =
                    Lane.IsExhibition ? Resources.RemoveExhibition : Resources.Exhibition;

                // A fresh view over the lane's SplitTimes, filtered by SplitsFilter, so
                // disregarded splits are hidden.
                var lcv = new ListCollectionView(Lane.SplitTimes);
                lcv.Filter = SplitsFilter;
                FilteredSplits = lcv;
            }
        }
    }

    public string NoShowButtonString
    {
        get => _noShowButtonString;
        set => SetProperty(ref _noShowButtonString, value);
    }

    public DelegateCommand NoShowCommand => _noShowCommand ?? (_noShowCommand = new DelegateCommand(NoShow));

    public DelegateCommand OpenPopupCommand => _openPopupCommand ?? (_openPopupCommand = new DelegateCommand(OpenPopup));

    public DelegateCommand PromoteBackupTimeCommand =>
        _promoteBackupTimeCommand ?? (_promoteBackupTimeCommand = new DelegateCommand(PromoteBackupTime, CanPromoteBackupTime));

    public DelegateCommand RestorePadTimeCommand =>
        _restorePadTimeCommand ?? (_restorePadTimeCommand = new DelegateCommand(RestorePadTime));

    /// <summary>
    /// Looked up again on every access, so each command uses whichever connection is current when
    /// it runs.
    /// </summary>
    private ISwimmingTimerClient? TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    public DelegateCommand UpdateBackupDiscardsCommand =>
        _updateBackupDiscardsCommand ?? (_updateBackupDiscardsCommand = new DelegateCommand(UpdatePadDiscards));

    #endregion Properties

    #region Methods

    private bool CanPromoteBackupTime() => CanUseCalculatedBackup;

    private async void Disqualify()
    {
        // Sends the opposite of the lane's current disqualified state, so each click toggles it;
        // nothing local changes here, and the caption is recomputed in the Lane setter.
        await TimerClient.UpdateRacePlaceAdjustmentFlagAsync(new UpdateRaceLanePlaceAdjustmentInfo(Lane.SwimHeatId, Lane.Id,
            PlaceAdjustmentFlags.Disqualify, !Lane.IsDisqualified));
    }

    private void EditFinishTime()
    {
        // A new edit view model is resolved from the container each time and preset to edit the
        // lane's official finish time at the heat's timing resolution; the backup popup is closed
        // before the dialog opens.
        IEditSplitTimeViewModel? viewModel = _containerProvider.Resolve<IEditSplitTimeViewModel>();

        viewModel.Title = $"{Resources.Edit} {Resources.FinalTime}";
        viewModel.Lane = Lane;
        viewModel.TimingResolution = Lane.SwimHeat.TimingResolution;
        viewModel.TypeToEdit = TimingEventType.OfficialFinish;
        viewModel.TimeToEdit = Lane.OfficialFinishTime;

        FinalTimeBackupPopupOpen = false;
        _dialogService.ShowDialogFromViewModel(viewModel, EditTimeCallback);
    }

    private void EditTimeCallback(IEditSplitTimeViewModel viewModel)
    {
        // The update is sent only when the dialog was confirmed, still targets the official finish
        // and the time actually differs; it is not awaited, so the callback returns at once.
        if (viewModel.Confirmed && viewModel.TypeToEdit == TimingEventType.OfficialFinish)
        {
            if (viewModel.TimeToEdit != Lane.OfficialFinishTime)
            {
                TimerClient.UpdateRaceLaneTimeAsync(new UpdateRaceLaneTimeInfo(Lane.SwimHeat.Id, Lane.Id, viewModel.TimeToEdit, viewModel.TypeToEdit));
            }
        }
    }

    private async void Exhibition()
    {
        // Toggles exhibition status the same way Disqualify toggles disqualification.
        await TimerClient.UpdateRacePlaceAdjustmentFlagAsync(new UpdateRaceLanePlaceAdjustmentInfo(Lane.SwimHeatId, Lane.Id,
            PlaceAdjustmentFlags.Exhibition, !Lane.IsExhibition));
    }

    private async void NoShow()
    {
        // Toggles the no-show flag by sending the negation of Lane.IsNoShow.
        await TimerClient.UpdateRacePlaceAdjustmentFlagAsync(new UpdateRaceLanePlaceAdjustmentInfo(Lane.SwimHeatId, Lane.Id,
            PlaceAdjustmentFlags.NoShow, !Lane.IsNoShow));
    }

    private void OpenPopup()
    {
        // Before the heat is finished the popup stays closed and no flags are touched.
        if (Lane.SwimHeat.IsFinished)
        {
            BackupAPresent = Lane.BackupATime is not null;
            BackupBPresent = Lane.BackupBTime is not null;
            BackupCPresent = Lane.BackupCTime is not null;
            DiscardBackupA = Lane.DiscardBackupATime;
            DiscardBackupB = Lane.DiscardBackupBTime;
            DiscardBackupC = Lane.DiscardBackupCTime;
            // Any one recorded backup is enough; for example, a lane with only a B time gives
            // true.
            CanUseCalculatedBackup = BackupAPresent || BackupBPresent || BackupCPresent;

            // Re-queries CanPromoteBackupTime so the promote command's enabled state follows the
            // value just computed.
            _promoteBackupTimeCommand.RaiseCanExecuteChanged();

            FinalTimeBackupPopupOpen = true;
        }
    }

    private async void PromoteBackupTime() => await TimerClient.UpdateRacePromoteBackupAsync(new UpdateRacePromoteBackupInfo(Lane.SwimHeatId, Lane.Id));

    private async void RestorePadTime() => await TimerClient.UpdateRaceRestoreOriginalPadAsync(new UpdateRaceRestoreOriginalPadInfo(Lane.SwimHeatId, Lane.Id));

    /// <summary>
    /// Items that are not SplitTime objects are excluded along with splits flagged
    /// DisregardThisSplit.
    /// </summary>
    private bool SplitsFilter(object obj) => obj is SplitTime st && !st.DisregardThisSplit;

    /// <summary>
    /// Sends the three current discard flags together, as filled in by OpenPopup and changed
    /// afterwards through their setters.
    /// </summary>
    private async void UpdatePadDiscards() => await TimerClient.UpdateRaceLaneBackupDiscardsAsync(new UpdateRaceLaneBackupDiscardsInfo(Lane.SwimHeatId, Lane.Id,
            DiscardBackupA, DiscardBackupB, DiscardBackupC));

    #endregion Methods
}
