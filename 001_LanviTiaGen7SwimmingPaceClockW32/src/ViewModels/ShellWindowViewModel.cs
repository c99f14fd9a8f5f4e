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
    /// The shell's view model: the controller's current workout with its groups, the commands on each group,
    /// the group editor and the workout dialog.
    /// </summary>
    public class ShellWindowViewModel : BindableBase
    {
        private readonly IContainerProvider _container;
        private readonly IDialogService _dialogService;
        private PaceClockWorkoutGroup _groupDraft = new();
        private PaceClockWorkoutGroup _selectedGroup;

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
            SaveWorkoutCommand = new DelegateCommand(
                    () => controller.UpdateCurrentWorkout(controller.CurrentWorkout.Description, controller.CurrentWorkout.WorkoutDate),
                    () => controller.CurrentWorkout != null)
                .ObservesProperty(() => Controller.CurrentWorkout);
            AddGroupCommand = new DelegateCommand(async () => await controller.AddGroup(GroupDraft), () => controller.CurrentWorkout != null)
                .ObservesProperty(() => Controller.CurrentWorkout);
            SaveGroupCommand = new DelegateCommand(() => controller.UpdateGroup(GroupDraft), () => SelectedGroup != null)
                .ObservesProperty(() => SelectedGroup);
            DeleteGroupCommand = new DelegateCommand(() => controller.DeleteGroup(SelectedGroup), () => SelectedGroup != null)
                .ObservesProperty(() => SelectedGroup);
        }

        /// <summary>Holds CurrentWorkout and the start all / stop all commands the shell binds to.</summary>
        public ClientPaceClockController Controller { get; }

        public DelegateCommand<PaceClockWorkoutGroup> StartStopGroupCommand { get; }

        public DelegateCommand<PaceClockWorkoutGroup> AdvanceSetCommand { get; }

        public DelegateCommand<PaceClockWorkoutGroup> ReverseSetCommand { get; }

        public DelegateCommand ChangeWorkoutCommand { get; }

        /// <summary>Sends the current workout's description and start date, as edited in the window.</summary>
        public DelegateCommand SaveWorkoutCommand { get; }

        /// <summary>Adds the group in the editor to the current workout.</summary>
        public DelegateCommand AddGroupCommand { get; }

        /// <summary>Sends the editor's description and sets for the selected group.</summary>
        public DelegateCommand SaveGroupCommand { get; }

        public DelegateCommand DeleteGroupCommand { get; }

        /// <summary>The group chosen in the list; the editor then holds a copy of its description and sets.</summary>
        public PaceClockWorkoutGroup SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                if (SetProperty(ref _selectedGroup, value))
                {
                    GroupDraft = new PaceClockWorkoutGroup
                    {
                        Id = value?.Id ?? 0,
                        Description = value?.Description,
                        Sets = value?.Sets.Select(s => new PaceClockWorkoutSet
                            { Id = s.Id, RepCount = s.RepCount, SetTime = s.SetTime, IsRestSet = s.IsRestSet }).ToList() ?? new()
                    };
                }
            }
        }

        /// <summary>The group being edited: a copy of the selected one, or a new group when none is selected.</summary>
        public PaceClockWorkoutGroup GroupDraft
        {
            get => _groupDraft;
            private set => SetProperty(ref _groupDraft, value);
        }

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
