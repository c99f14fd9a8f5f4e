using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>
    /// The meet-management screen's teams and athletes page (003) on the current meet of the demo meet's Gen7Server, its
    /// dialogs filled in as an operator does. The page's UI-thread work (its lists' WPF views) is not run here.
    /// </summary>
    public class TeamsAndAthletesTests
    {
        [Fact]
        public async Task AnAddedTeamAndItsAddedAthleteReachTheCurrentMeetOnTheTimer()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var page = await Page.OpenAsync(server);

            // Fill must be set before the command runs, because the dialog is filled inside
            // ShowDialogFromViewModelAsync just before OK is pressed.
            page.Dialogs.Fill = vm => (((AddEditTeamViewModel)vm).TeamName, ((AddEditTeamViewModel)vm).TeamAbbrev) = ("Sharks", "SHK");
            await page.DoAsync(page.Vm.AddTeamCommand.Execute);
            // The predicate matches on both fields, so a team saved with only one of them right
            // fails here.
            var team = Assert.Single(await page.TeamsAsync(), t => t.Abbreviation == "SHK" && t.FullName == "Sharks");

            // Selecting a team reloads its athletes, so the page hands the usual
            // list-then-commands work to the UI thread and DoAsync waits for both.
            await page.DoAsync(() => page.Vm.SelectedTeam = team);
            page.Dialogs.Fill = vm => (((AddEditAthleteViewModel)vm).FamilyName, ((AddEditAthleteViewModel)vm).GivenName) = ("Lee", "Ann");
            await page.DoAsync(page.Vm.AddAthleteCommand.Execute);
            // The new team starts empty, so exactly one athlete proves the add reached the timer
            // once.
            var added = Assert.Single((await page.TeamsAsync()).Single(t => t.Id == team.Id).Athletes);
            Assert.Equal(("Lee", "Ann"), (added.FamilyName, added.GivenName));
        }

        [Fact]
        public async Task EditingNeedsASelectionStartsFromItAndWritesTheChangeToTheTimer()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var page = await Page.OpenAsync(server);
            var team = (await page.TeamsAsync())[0];
            var athlete = team.Athletes[0];
            // This snapshot is compared twice: with what the edit dialogs open with, and with the
            // names left after a failed save in the stopped-timer test.
            var before = new[] { team.FullName, team.Abbreviation, athlete.FamilyName, athlete.GivenName };
            Assert.False(page.Vm.EditTeamCommand.CanExecute());
            Assert.False(page.Vm.EditAthleteCommand.CanExecute());

            await page.DoAsync(() => page.Vm.SelectedTeam = team);
            // Setting the athlete triggers no reload that has to be waited for, unlike the team.
            page.Vm.SelectedAthlete = athlete;
            Assert.True(page.Vm.EditTeamCommand.CanExecute());
            Assert.True(page.Vm.EditAthleteCommand.CanExecute());

            // Both Fill callbacks record the dialog's starting values before overwriting them,
            // which proves each dialog opens on the selected team or athlete.
            var shown = new List<string>();
            page.Dialogs.Fill = vm =>
            {
                var dialog = (AddEditTeamViewModel)vm;
                shown.AddRange(new[] { dialog.TeamName, dialog.TeamAbbrev });
                (dialog.TeamName, dialog.TeamAbbrev) = ("Renamed", "RNM");
            };
            await page.DoAsync(page.Vm.EditTeamCommand.Execute);
            page.Dialogs.Fill = vm =>
            {
                var dialog = (AddEditAthleteViewModel)vm;
                shown.AddRange(new[] { dialog.FamilyName, dialog.GivenName });
                (dialog.FamilyName, dialog.GivenName) = ("Renamed", "Given");
            };
            await page.DoAsync(page.Vm.EditAthleteCommand.Execute);

            Assert.Equal(before, shown);
            // The team is read back from the timer, not from the page's objects, so this checks
            // what the server stored.
            var edited = (await page.TeamsAsync()).Single(t => t.Id == team.Id);
            Assert.Equal(("Renamed", "RNM"), (edited.FullName, edited.Abbreviation));
            Assert.Equal(("Renamed", "Given"), edited.Athletes.Where(a => a.Id == athlete.Id).Select(a => (a.FamilyName, a.GivenName)).Single());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task DeletingAnAthleteOrATeamTakesAYes(bool yes)
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var page = await Page.OpenAsync(server);
            var team = (await page.TeamsAsync())[0];
            var athlete = team.Athletes[0];
            await page.DoAsync(() => page.Vm.SelectedTeam = team);
            page.Vm.SelectedAthlete = athlete;
            // Yes answers the delete confirmation. With Yes, each delete is expected to cause two
            // UI-thread calls; with No, none.
            page.Dialogs.Yes = yes;

            // A No ends the command there: nothing is reloaded.
            await page.DoAsync(page.Vm.DeleteAthleteCommand.Execute, yes ? 2 : 0);
            // With No the athlete must still be on the timer, and with Yes it must be gone.
            Assert.Equal(!yes, (await page.TeamsAsync()).Single(t => t.Id == team.Id).Athletes.Any(a => a.Id == athlete.Id));
            await page.DoAsync(page.Vm.DeleteTeamCommand.Execute, yes ? 2 : 0);
            Assert.Equal(!yes, (await page.TeamsAsync()).Any(t => t.Id == team.Id));
        }

        [Fact]
        public async Task WhatTheTimerCannotTakeEndsNothingAndLeavesTheTeamAndTheAthleteAsTheyWere()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var page = await Page.OpenAsync(server);
            var team = (await page.TeamsAsync())[0];
            var athlete = team.Athletes[0];
            await page.DoAsync(() => page.Vm.SelectedTeam = team);
            page.Vm.SelectedAthlete = athlete;
            var before = new[] { team.FullName, team.Abbreviation, athlete.FamilyName, athlete.GivenName };
            var renames = 0;
            // Interlocked.Add with 0 keeps a single atomic update while counting only FullName and
            // FamilyName changes.
            team.PropertyChanged += (_, e) => Interlocked.Add(ref renames, e.PropertyName == nameof(Team.FullName) ? 1 : 0);
            athlete.PropertyChanged += (_, e) => Interlocked.Add(ref renames, e.PropertyName == nameof(Athlete.FamilyName) ? 1 : 0);
            // From here every call to the timer fails.
            await server.App.StopAsync();

            page.Dialogs.Fill = vm => (((AddEditTeamViewModel)vm).TeamName, ((AddEditTeamViewModel)vm).TeamAbbrev) = ("Renamed", "RNM");
            page.Vm.EditTeamCommand.Execute();
            page.Dialogs.Fill = vm => (((AddEditAthleteViewModel)vm).FamilyName, ((AddEditAthleteViewModel)vm).GivenName) = ("Renamed", "Given");
            page.Vm.EditAthleteCommand.Execute();

            // Each name is changed by its edit, then changed back once the timer has failed to take it.
            await TimingServer.UntilAsync(() => Task.FromResult(Volatile.Read(ref renames) == 4));
            Assert.Equal(before, new[] { team.FullName, team.Abbreviation, athlete.FamilyName, athlete.GivenName });

            // Deleting the team and opening the page again fail as well; the page's reload still refreshes the commands.
            page.Vm.DeleteTeamCommand.Execute();
            await page.DoAsync(() =>
            {
                // Switching IsActive off and on runs activation again, the same as reopening the
                // page.
                page.Vm.IsActive = false;
                page.Vm.IsActive = true;
            }, 1);
        }

        /// <summary>The page, activated on the session that the client's race controller loaded from the timer.</summary>
        private sealed class Page
        {
            /// <summary>
            /// Shared with the view model, so its call count tells DoAsync when the page's UI work
            /// has been handed over.
            /// </summary>
            private readonly NoUiThread _ui = new();
            private ClientRaceController _race;
            private ISwimmingTimerClient _timer;

            public OperatorDialogs Dialogs { get; } = new();

            public TeamsAndAthletesViewModel Vm { get; private set; }

            public static async Task<Page> OpenAsync(TimingServer server)
            {
                var page = new Page();
                var events = new EventAggregator();
                var container = await server.ClientContainerAsync(events);
                page._race = container.Resolve<ClientRaceController>();
                // Loading gives the race controller its current session, whose SwimMeetId
                // TeamsAsync needs.
                await page._race.LoadAsync();
                var manager = container.Resolve<ITimerClientManager>();
                page._timer = manager.GetCurrentConnection<ISwimmingTimerClient>();
                // Made by hand: the container's look at its properties stops at their WPF types.
                page.Vm = new TeamsAndAthletesViewModel(manager, container, page._ui, page.Dialogs, events,
                    NullLogger<TeamsAndAthletesViewModel>.Instance);
                // Activation reloads the teams, then refreshes the commands.
                await page.DoAsync(() => page.Vm.IsActive = true, 3);
                return page;
            }

            /// <summary>
            /// Does what the operator does and waits for the page's reload that ends it (by default a list and then the
            /// commands handed to the UI thread), so that nothing is left running when the timer stops.
            /// </summary>
            public async Task DoAsync(Action action, int uiWork = 2)
            {
                // The target is taken before the action, so the action's own UI work is counted.
                // For example, 3 earlier calls plus the default 2 means waiting until the count
                // reaches 5.
                var expected = _ui.Calls + uiWork;
                action();
                await TimingServer.UntilAsync(() => Task.FromResult(_ui.Calls >= expected));
                // The exact equality also fails a test whose action handed more work to the UI
                // thread than it declared.
                Assert.Equal(expected, _ui.Calls);
            }

            /// <summary>
            /// Reads the teams fresh from the timer, athletes included, so each check sees the
            /// server's state and not the page's objects.
            /// </summary>
            public Task<List<Team>> TeamsAsync() => _timer.GetTeamsForMeetAsync(_race.CurrentSession.SwimMeetId, nameof(Team.Athletes));
        }

        /// <summary>The operator: fills in each dialog and presses OK, and answers every question with Yes (or No).</summary>
        internal sealed class OperatorDialogs : IDialogService
        {
            /// <summary>
            /// When Fill is null, OK is pressed with the dialog's own values.
            /// </summary>
            public Action<object> Fill { get; set; }

            public bool Yes { get; set; } = true;

            public bool EnableAnimations { get; set; }

            public async Task<T> ShowDialogFromViewModelAsync<T>(T viewModel, bool resizable = false) where T : class
            {
                // Every dialog the page opens is assumed to derive from ConfirmationViewModelBase,
                // because OK and CloseRequested come from there.
                var dialog = (ConfirmationViewModelBase)(object)viewModel;
                // RunContinuationsAsynchronously keeps the awaiting code from resuming inline
                // inside the CloseRequested handler.
                var closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                // The handler is attached before OK is pressed, so a close raised during OK is
                // still caught.
                dialog.CloseRequested += (_, _) => closed.TrySetResult();
                Fill?.Invoke(dialog);
                ((System.Windows.Input.ICommand)dialog.OkCommand).Execute(null);
                await closed.Task;
                return viewModel;
            }

            /// <summary>
            /// Throws, so any page path that uses the callback form of the dialog shows up as an
            /// exception instead of passing silently.
            /// </summary>
            public void ShowDialogFromViewModel<T>(T viewModel, Action<T> callback, bool resizable = false) where T : class =>
                throw new NotSupportedException();

            public Task<bool> ShowYesNoQuestionAsync(string question) => Task.FromResult(Yes);

            /// <summary>
            /// The callback runs before the method returns.
            /// </summary>
            public void ShowYesNoQuestionWithCallback(string question, Action<bool> callback) => callback(Yes);

            /// <summary>
            /// Messages and errors are dismissed at once, so the page's error handling continues
            /// without waiting.
            /// </summary>
            public Task ShowMessageAsync(string message) => Task.CompletedTask;

            public void ShowMessageWithCallback(string message, Action callback) => callback?.Invoke();

            public Task ShowErrorAsync(string message) => Task.CompletedTask;

            /// <summary>
            /// The remaining question and login dialogs throw NotSupportedException.
            /// </summary>
            public Task<bool> ShowQuestionWithAnswersAsync(string question, string firstAnswer, string secondAnswer) =>
                throw new NotSupportedException();

            public Task<bool?> ShowQuestionWithAnswersAsync(string question, string firstAnswer, string secondAnswer, string cancelAnswer) =>
                throw new NotSupportedException();

            public Task<QuadAnswer> ShowQuestionWith4AnswersAsync(string question, string firstAnswer, string secondAnswer,
                string thirdAnswer, string cancelAnswer) => throw new NotSupportedException();

            public Task<(string Username, string Password)> ShowLoginDialogAsync(string message, bool hideUsername, bool allowCancel,
                string initialUsername) => throw new NotSupportedException();
        }

        /// <summary>No UI thread here: the work the page gives it (filling its lists' WPF views) is counted and left undone.</summary>
        internal sealed class NoUiThread : IExecute
        {
            /// <summary>
            /// Updated through Interlocked and read through Volatile, because the page's async
            /// continuations may call OnUIThread from other threads while the test polls.
            /// </summary>
            private int _calls;

            public int Calls => Volatile.Read(ref _calls);

            public void OnUIThread(Action action) => Interlocked.Increment(ref _calls);

            /// <summary>
            /// The async form is neither run nor counted, so waits in DoAsync count only OnUIThread
            /// calls.
            /// </summary>
            public Task OnUIThreadAsync(Func<Task> action) => Task.CompletedTask;
        }
    }
}
