using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Data;

using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.WpfCommon.Controllers
{
    /// <summary>
    /// One lane of the current race: its data from the timer (times, splits, place) and the operator's lane
    /// commands. Switching a lane on or off is allowed while the race is reset, and so is its own race distance when
    /// the session allows one; arming and touch corrections while it runs; disqualifying once the race has started.
    /// </summary>
    public class ClientLaneController : BindableBase
    {
        private readonly IContainerProvider _container;
        private readonly ClientRaceController _race;
        private Lane _lane;

        public ClientLaneController(ClientRaceController race, IContainerProvider container)
        {
            _race = race;
            _container = container;
            ToggleOnOffCommand = new DelegateCommand(ToggleOnOff, () => _race.IsReset && Lane != null);
            DisqualifyCommand = new DelegateCommand(ToggleDisqualify, () => !_race.IsReset && IsActive && !IsTurnedOff);
            SplitArmCommand = new DelegateCommand(() => _ = _race.CallTimerAsync(() => _race.RaceTimer.ArmSplitAsync(_race.CourseId, LaneNumber)), CanCorrect);
            FinishArmCommand = new DelegateCommand(() => _ = _race.CallTimerAsync(() => _race.RaceTimer.ArmFinishAsync(_race.CourseId, LaneNumber)), CanCorrect);
            PlusTouchCommand = new DelegateCommand(() => _ = _race.CallTimerAsync(() => _race.RaceTimer.PlusTouchAsync(_race.CourseId, LaneNumber)), CanCorrect);
            MinusTouchCommand = new DelegateCommand(() => _ = _race.CallTimerAsync(() => _race.RaceTimer.MinusTouchAsync(_race.CourseId, LaneNumber)), CanCorrect);
            ChangeRaceDistanceCommand = new DelegateCommand(() => _ = _race.CallTimerAsync(ChangeRaceDistanceAsync),
                () => _race.IsReset && Lane != null && _race.CurrentSession?.Settings?.AllowPerLaneDistanceSetting == true);
        }

        /// <summary>The lane as the timer last reported it (OfficialFinishTime, Place, SplitTimes, ...).</summary>
        public Lane Lane
        {
            get => _lane;
            set => SetProperty(ref _lane, value, () =>
            {
                RaisePropertyChanged(nameof(LaneNumber));
                RaisePropertyChanged(nameof(IsActive));
                RaisePropertyChanged(nameof(IsTurnedOff));
                UpdateCommands();
            });
        }

        public int LaneNumber => Lane?.LaneNumber ?? 0;

        /// <summary>The lane is one of the pool's lanes in use (only these are shown).</summary>
        public bool IsActive => Lane?.IsActive ?? false;

        public bool IsTurnedOff => Lane?.IsTurnedOff ?? false;

        public DelegateCommand ToggleOnOffCommand { get; }

        public DelegateCommand DisqualifyCommand { get; }

        public DelegateCommand SplitArmCommand { get; }

        public DelegateCommand FinishArmCommand { get; }

        public DelegateCommand PlusTouchCommand { get; }

        public DelegateCommand MinusTouchCommand { get; }

        public DelegateCommand ChangeRaceDistanceCommand { get; }

        /// <summary>Re-evaluates which lane commands are available (before a click or the lane menu acts on them).</summary>
        public void UpdateCommands()
        {
            ToggleOnOffCommand.RaiseCanExecuteChanged();
            DisqualifyCommand.RaiseCanExecuteChanged();
            SplitArmCommand.RaiseCanExecuteChanged();
            FinishArmCommand.RaiseCanExecuteChanged();
            PlusTouchCommand.RaiseCanExecuteChanged();
            MinusTouchCommand.RaiseCanExecuteChanged();
            ChangeRaceDistanceCommand.RaiseCanExecuteChanged();
        }

        private bool CanCorrect() => _race.IsRunning && IsActive && !IsTurnedOff;

        // The view calls Execute directly on a click, so the rule is checked here too.
        private async void ToggleOnOff()
        {
            if (!ToggleOnOffCommand.CanExecute()) return;
            await _race.CallTimerAsync(() => _race.RaceTimer.SetLaneTurnedOffAsync(_race.CourseId, LaneNumber, !IsTurnedOff));
            await _race.RefreshAsync();
        }

        /// <summary>Lets the operator pick a distance shorter than the event's for the lane; the timer finishes the lane there.</summary>
        private async Task ChangeRaceDistanceAsync()
        {
            var settings = _race.CurrentSession.Settings;
            var dialog = _container.Resolve<IChangeLaneRaceDistanceViewModel>();
            dialog.Lane = Lane;
            dialog.OriginalDistance = _race.CurrentEvent?.Distance ?? 0;
            dialog.PoolLength = settings.PoolLength;
            dialog.PoolUnit = settings.PoolUnit;
            dialog.UpdateAvailableDistances();
            dialog = await _container.Resolve<IDialogService>().ShowDialogFromViewModelAsync(dialog);
            if (dialog.Confirmed)
            {
                await _race.RaceTimer.SetLaneRaceDistanceAsync(_race.CourseId, LaneNumber, dialog.Distance);
            }
        }

        private async void ToggleDisqualify()
        {
            if (!DisqualifyCommand.CanExecute() || _race.CurrentHeat == null) return;
            var info = new UpdateRaceLanePlaceAdjustmentInfo(_race.CurrentHeat.Id, Lane.Id, PlaceAdjustmentFlags.Disqualify, !Lane.IsDisqualified);
            await _race.CallTimerAsync(() => _race.TimerClient.UpdateRacePlaceAdjustmentFlagAsync(info));
            await _race.RefreshAsync();
        }
    }
}
