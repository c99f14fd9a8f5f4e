using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.PaceClockW32.Controllers;
using LanviTia.Gen7.Swimming.PaceClockW32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Data;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.PaceClockW32.ViewModels
{
    /// <summary>
    /// The shell's view model: the controller's current workout with its groups, the commands on each group and
    /// the workout dialog.
    /// </summary>
    public class ShellWindowViewModel : BindableBase
    {
        private readonly IContainerProvider _container;
        private readonly IDialogService _dialogService;

        public ShellWindowViewModel(ClientPaceClockController controller, IDialogService dialogService,
            IContainerProvider container)
        {
            Controller = controller;
            _dialogService = dialogService;
            _container = container;
            StartStopGroupCommand = new DelegateCommand<PaceClockWorkoutGroup>(controller.StartStopGroup);
            AdvanceSetCommand = new DelegateCommand<PaceClockWorkoutGroup>(controller.AdvanceGroupSet);
            ReverseSetCommand = new DelegateCommand<PaceClockWorkoutGroup>(controller.ReverseGroupSet);
            ChangeWorkoutCommand = new DelegateCommand(ChangeWorkout);
        }

        /// <summary>Holds CurrentWorkout and the start all / stop all commands the shell binds to.</summary>
        public ClientPaceClockController Controller { get; }

        public DelegateCommand<PaceClockWorkoutGroup> StartStopGroupCommand { get; }

        public DelegateCommand<PaceClockWorkoutGroup> AdvanceSetCommand { get; }

        public DelegateCommand<PaceClockWorkoutGroup> ReverseSetCommand { get; }

        public DelegateCommand ChangeWorkoutCommand { get; }

        /// <summary>
        /// Shows the timer's workouts, oldest first; on OK the chosen workout, or a new one created from the
        /// description and start time, becomes the current workout.
        /// </summary>
        private async void ChangeWorkout()
        {
            var timerClient = _container.Resolve<IPaceClockTimerClient>();
            var vm = _container.Resolve<ChangeWorkoutViewModel>();
            var workouts = await timerClient.PaceClockGetWorkoutsAsync(new PaceClockGetWorkoutsRequest(DateTime.MinValue, DateTime.MaxValue));
            vm.Workouts = workouts.OrderBy(w => w.WorkoutDate).ToObservableCollection();
            vm = await _dialogService.ShowDialogFromViewModelAsync(vm);
            if (!vm.Confirmed)
            {
                return;
            }

            var workoutId = vm.UseExistingWorkout
                ? vm.SelectedWorkout.Id
                : await Controller.AddWorkout(vm.NewWorkoutDescription, vm.NewWorkoutStartTime.Value);
            await Controller.SetCurrentWorkout(workoutId, true);
        }
    }
}
