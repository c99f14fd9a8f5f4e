/*
 * Runs the pace clock's controller, main window and change-workout dialog against a timing server
 * with no tag, plus one dialog check that needs no server. Controllers are built by hand from an
 * event aggregator, the connection manager from ConnectAsync, a dialog service that answers yes to
 * everything, and a null logger. The window's commands go through that controller. Changes reach
 * the timer and come back as pushes, so the tests poll with Until or wait on semaphores released
 * by PaceClockNewDataLoadedEvent and by Workouts property changes. A second controller in the
 * first test shows that a clock started later reads the same state from the timer.
 */
using System.Windows.Input;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.PaceClockW32.Controllers;
using LanviTia.Gen7.Swimming.PaceClockW32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.PaceClockW32.ViewModels;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>The pace clock's controller and workout dialog (001) against Gen7Server on 127.0.0.1.</summary>
    public class PaceClockTests
    {
        /// <summary>
        /// Shared by Until and by the semaphore waits.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        [Fact]
        public async Task ControllerRunsAWorkoutOnTheTimer()
        {
            await using var server = await TimingServer.StartAsync();
            var events = new EventAggregator();
            var controller = new ClientPaceClockController(events, await server.ConnectAsync(events), new AnsweringDialogService(),
                NullLogger<ClientPaceClockController>.Instance);
            // The window's workout and group commands, each through the controller.
            var window = new ShellWindowViewModel(controller, new AnsweringDialogService(), null);
            // With no current workout there is nothing to add a group to.
            Assert.False(window.AddGroupCommand.CanExecute());

            // AddWorkout returns the new workout's id, which is then made current and matches what
            // the timer reports as current.
            var workoutId = await controller.AddWorkout("Sprints", DateTime.Today.AddHours(6));
            await controller.SetCurrentWorkout(workoutId, true);
            Assert.Equal("Sprints", controller.CurrentWorkout.Description);
            Assert.Equal(workoutId, await controller.GetCurrentWorkout());

            // Description and start date edited in the window come back from the timer.
            var edited = controller.CurrentWorkout;
            // The edits go into the current workout object itself, and SaveWorkoutCommand sends
            // them to the timer.
            edited.Description = "Sprints and kicks";
            edited.WorkoutDate = DateTime.Today.AddHours(7);
            window.SaveWorkoutCommand.Execute();
            // The save ends with a reload that replaces CurrentWorkout with a new object, so a
            // changed reference shows that the timer's copy has arrived.
            await Until(() => controller.CurrentWorkout != edited);
            Assert.Equal(("Sprints and kicks", DateTime.Today.AddHours(7)),
                (controller.CurrentWorkout.Description, controller.CurrentWorkout.WorkoutDate));

            // The group is built in GroupDraft with one set of 4 reps at 30 s, then added to the
            // current workout.
            window.GroupDraft.Description = "Lane 1";
            window.GroupDraft.Sets.Add(new PaceClockWorkoutSet { RepCount = 4, SetTime = TimeSpan.FromSeconds(30) });
            window.AddGroupCommand.Execute();
            await Until(() => controller.CurrentWorkout.Groups.Count == 1);
            var group = controller.CurrentWorkout.Groups[0];
            // A new group starts out stopped.
            Assert.Equal(PaceClockWorkoutGroupState.Stopped, group.WorkoutGroupState);

            // A pace clock started now shows the new group as the timer reads it, with no push: rep 1 of 4.
            var laterEvents = new EventAggregator();
            // A second controller, with its own aggregator and connection, shows what a pace clock
            // started now reads from the timer.
            var started = new ClientPaceClockController(laterEvents, await server.ConnectAsync(laterEvents), new AnsweringDialogService(),
                NullLogger<ClientPaceClockController>.Instance);
            await started.SetCurrentWorkout(await started.GetCurrentWorkout(), false);
            var shown = Assert.Single(started.CurrentWorkout.Groups);
            // Rep 1 of 4 comes from the group's only set, which has 4 reps.
            Assert.Equal((1, 4), (shown.CurrentRepCount, shown.CurrentSetTotalReps));

            // The selected group is edited in a copy; saved, it keeps its id and its new rest set gets one of its own.
            window.SelectedGroup = group;
            // These edits go into the draft copy and reach the group only when it is saved.
            window.GroupDraft.Description = "Lanes 1-2";
            // A rest set whose RepCount is left at 0.
            window.GroupDraft.Sets.Add(new PaceClockWorkoutSet { IsRestSet = true, SetTime = TimeSpan.FromSeconds(60) });
            window.SaveGroupCommand.Execute();
            await Until(() => controller.CurrentWorkout.Groups[0].Description == "Lanes 1-2");
            group = Assert.Single(controller.CurrentWorkout.Groups);
            // The same id as the selected group, so the save updated the group instead of adding
            // one.
            Assert.Equal(window.SelectedGroup.Id, group.Id);
            // Sets keep their order: 4 reps, then the rest set's 0.
            Assert.Equal(new[] { 4, 0 }, group.Sets.Select(s => s.RepCount));
            // No set id is 0, so the new rest set was given an id by the timer.
            Assert.DoesNotContain(0, group.Sets.Select(s => s.Id));

            // The controller does not refetch after start or stop: only the timer's status push changes the state.
            controller.StartAllGroupsCommand.Execute();
            // The push also fills the current set's total from the group's sets.
            await Until(() => group.WorkoutGroupState == PaceClockWorkoutGroupState.Playing && group.CurrentSetTotalReps == 4);
            // The group's current set is its first one, the 4-rep set.
            Assert.Equal(group.Sets[0].Id, group.CurrentSetId);
            controller.StopAllGroupsCommand.Execute();
            await Until(() => group.WorkoutGroupState == PaceClockWorkoutGroupState.Stopped);

            // Deletes the selected group; the dialog service answers yes to any confirmation.
            window.DeleteGroupCommand.Execute();
            await Until(() => controller.CurrentWorkout.Groups.Count == 0);
        }

        [Fact]
        public void OkNeedsASelectedWorkoutOrANewStartTime()
        {
            // The validation checked here runs with no timer client or controller.
            var vm = new ChangeWorkoutViewModel(new AnsweringDialogService(), new EventAggregator(), null, null);
            Assert.True(vm.UseExistingWorkout);
            // With an existing workout chosen but none selected, IsOk is false and OK is disabled.
            Assert.False(vm.IsOk);
            Assert.False(((ICommand)vm.OkCommand).CanExecute(null));

            vm.SelectedWorkout = new PaceClockWorkout { Id = 1 };
            Assert.True(((ICommand)vm.OkCommand).CanExecute(null));
            // Deleting also needs a selected workout.
            Assert.True(vm.DeleteWorkoutCommand.CanExecute());

            // A new workout needs only its start time (the next full hour at first), not a description.
            vm.SelectedWorkout = null;
            vm.UseExistingWorkout = false;
            vm.CreateNewWorkout = true;
            Assert.True(vm.IsOk);
            // Clearing the start time fails IsOk and also reports a validation error.
            vm.NewWorkoutStartTime = null;
            Assert.False(vm.IsOk);
            Assert.True(vm.HasErrors);
            vm.NewWorkoutStartTime = DateTime.Today.AddHours(18);
            Assert.True(((ICommand)vm.OkCommand).CanExecute(null));
            // A start time set again clears the error and enables OK.
            Assert.False(vm.HasErrors);
        }

        [Fact]
        public async Task DeletingTheLastWorkoutSwitchesToANewOne()
        {
            await using var server = await TimingServer.StartAsync();
            var events = new EventAggregator();
            var manager = await server.ConnectAsync(events);
            var dialogService = new AnsweringDialogService();
            var controller = new ClientPaceClockController(events, manager, dialogService, NullLogger<ClientPaceClockController>.Instance);
            // Each new workout comes back as new data; the dialog opens after both, so every later reload is its own.
            var pushes = new SemaphoreSlim(0);
            // Subscribed before the adds, so neither of the two pushes is missed.
            events.GetEvent<PaceClockNewDataLoadedEvent>().Subscribe(_ => pushes.Release());
            await controller.AddWorkout("Late", DateTime.Today.AddHours(18));
            await controller.AddWorkout("Early", DateTime.Today.AddHours(6));
            // Both pushes must arrive before the dialog exists, so that neither counts as a reload
            // below.
            Assert.True(await pushes.WaitAsync(Timeout) && await pushes.WaitAsync(Timeout));

            // The dialog uses the controller's aggregator, so it hears the same pushes.
            var vm = new ChangeWorkoutViewModel(dialogService, events, manager.GetCurrentConnection<IPaceClockTimerClient>(), controller);
            var reloads = new SemaphoreSlim(0);
            // Each replacement of Workouts releases reloads once.
            vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ChangeWorkoutViewModel.Workouts))
                {
                    reloads.Release();
                }
            };

            // New data on the timer fills the list from it, oldest first.
            events.GetEvent<PaceClockNewDataLoadedEvent>().Publish(new PaceClockNewDataInfo());
            Assert.True(await reloads.WaitAsync(Timeout));
            // Late was added first but Early is listed first: the order follows the start times,
            // 6:00 before 18:00.
            Assert.Equal(new[] { "Early", "Late" }, vm.Workouts.Select(w => w.Description));

            vm.SelectedWorkout = vm.Workouts[0];
            vm.DeleteWorkoutCommand.Execute();
            // While one workout remains, the dialog stays on choosing an existing one.
            Assert.True(vm.UseExistingWorkout);
            // The timer's deletion comes back as new data, which refills the list.
            Assert.True(await reloads.WaitAsync(Timeout));
            Assert.Equal("Late", Assert.Single(vm.Workouts).Description);

            vm.SelectedWorkout = vm.Workouts[0];
            vm.DeleteWorkoutCommand.Execute();
            // Deleting the last workout empties the list at once and switches the dialog to
            // creating a new one, which is valid with its default start time.
            Assert.Empty(vm.Workouts);
            Assert.False(vm.UseExistingWorkout);
            Assert.True(vm.CreateNewWorkout);
            Assert.True(vm.IsOk);
            // The reload still follows, and the timer confirms that no workout is left across the
            // widest date range.
            Assert.True(await reloads.WaitAsync(Timeout));
            Assert.Empty(await manager.GetCurrentConnection<IPaceClockTimerClient>()
                .PaceClockGetWorkoutsAsync(new PaceClockGetWorkoutsRequest(DateTime.MinValue, DateTime.MaxValue)));
        }

        private static async Task Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Timeout;
            // Polls every 50 ms and fails with a message once Timeout has passed.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for the timer's status.");
                await Task.Delay(50);
            }
        }

        /// <summary>Answers yes to every question; messages are taken as read.</summary>
        private sealed class AnsweringDialogService : IDialogService
        {
            public bool EnableAnimations { get; set; }

            /// <summary>
            /// Calls back at once with the unchanged view model, as though the operator accepted
            /// the dialog.
            /// </summary>
            public void ShowDialogFromViewModel<T>(T viewModel, Action<T> callback, bool resizable = false) where T : class =>
                callback?.Invoke(viewModel);

            /// <summary>
            /// Completes at once with the same view model.
            /// </summary>
            public Task<T> ShowDialogFromViewModelAsync<T>(T viewModel, bool resizable = false) where T : class => Task.FromResult(viewModel);

            public Task ShowMessageAsync(string message) => Task.CompletedTask;

            public void ShowMessageWithCallback(string message, Action callback) => callback?.Invoke();

            public Task ShowErrorAsync(string message) => Task.CompletedTask;

            public Task<bool> ShowYesNoQuestionAsync(string question) => Task.FromResult(true);

            public void ShowYesNoQuestionWithCallback(string question, Action<bool> callback) => callback?.Invoke(true);

            /// <summary>
            /// Returns true, as the other questions do.
            /// </summary>
            public Task<bool> ShowQuestionWithAnswersAsync(string question, string firstAnswer, string secondAnswer) => Task.FromResult(true);

            public Task<bool?> ShowQuestionWithAnswersAsync(string question, string firstAnswer, string secondAnswer, string cancelAnswer) =>
                Task.FromResult<bool?>(true);

            /// <summary>
            /// Always picks the first of the four answers.
            /// </summary>
            public Task<QuadAnswer> ShowQuestionWith4AnswersAsync(string question, string firstAnswer, string secondAnswer,
                string thirdAnswer, string cancelAnswer) => Task.FromResult(QuadAnswer.Option1);

            /// <summary>
            /// No credentials: both fields are null.
            /// </summary>
            public Task<(string Username, string Password)> ShowLoginDialogAsync(string message, bool hideUsername, bool allowCancel,
                string initialUsername) => Task.FromResult<(string, string)>((null, null));
        }
    }
}
