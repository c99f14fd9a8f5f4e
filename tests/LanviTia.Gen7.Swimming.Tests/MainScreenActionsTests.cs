/*
 * Drives the client's race controller through printing, per-lane race distances and scoreboard
 * name files, on a demo-tagged timing server, and checks each result by reading it back from the
 * timer connection. Each server test starts its own server and gets the controller, timer, event
 * aggregator and container from DemoRaceAsync. The controller's state changes arrive from the
 * timer asynchronously, so every step polls with Until. Touch injects near-end pad touches so that
 * split and finish times are known in advance. The event dialog test needs no server and checks
 * only the custom-distance defaults.
 */
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Data;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>
    /// The race screen's actions that its toolbar, quick options and lane menu hand to the race controllers (Print's race,
    /// a lane's race distance, the scoreboard names), on the demo meet of Gen7Server, and its event properties dialog.
    /// </summary>
    public class MainScreenActionsTests
    {
        [Fact]
        public async Task PrintReportsTheRaceJustFinishedNotTheNextOne()
        {
            // Disposed asynchronously when the test ends, so each test runs against a server of
            // its own.
            await using var server = await TimingServer.StartAsync("Demo");
            var (race, timer, events, _) = await DemoRaceAsync(server);
            // Before any heat has been swum there is nothing to print, so the finished race is
            // null.
            Assert.Null(await race.GetFinishedRaceAsync());

            // Event 3 (50 yards: two lengths), heat 1: lane 1 finishes, then the shell's reset moves on to heat 2.
            await race.ChangeEventHeatAsync(race.Events[2]);
            // ChangeEventHeatAsync can return before the timer's push reaches the controller, so
            // the test polls until event 3 shows.
            await Until(() => race.CurrentEvent?.EventNumber == 3);
            // Captured before the reset, because CurrentHeat later moves to heat 2 and the check
            // below needs the swum heat's id.
            var raced = race.CurrentHeat;
            // The start is injected at clock zero, so each touch time below is also the race time.
            await timer.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(TimingEventEnd.Course, true, TimeSpan.Zero, race.CourseId));
            await Until(() => race.IsRunning);
            // Touch divides the time's ticks by 2500: 30 s is 300,000,000 ticks, sent as 120,000.
            // Two touches make the two lengths, and the one at 61 s is the official finish.
            await Touch(timer, race, 1, 30);
            await Touch(timer, race, 1, 61);
            await Until(() => race.Lanes[0].Lane.OfficialFinishTime != null);
            // Publishing SendRaceResetToServerEvent plays the shell's reset; the controller moves
            // to heat 2 only after the timer reports it.
            events.GetEvent<SendRaceResetToServerEvent>().Publish(new RaceResetEventInfo(race.CourseId, false, 0));
            await Until(() => race.IsReset && race.CurrentHeat.HeatNumber == 2);

            // Asked after the reset, so the race returned must be the heat just swum (event 3,
            // heat 1), not the new current heat 2.
            var printed = await race.GetFinishedRaceAsync();
            Assert.Equal((raced.Id, 3, 1), (printed.Id, printed.SwimEvent.EventNumber, printed.HeatNumber));
            var row = printed.GetRaceSummaryData()[0];
            Assert.Equal(("Demo Meet", printed.RaceNumber), (row.MeetTitle, row.RaceNumber));
            // Formatted with the race's own timing resolution, so the check holds whatever
            // resolution the demo meet uses.
            Assert.Equal(TimeSpanFormatter.TimeSpanToString(TimeSpan.FromSeconds(61), printed.TimingResolution), row.FinalTime);
        }

        [Fact]
        public async Task ALaneRaceDistanceReachesTheTimerAndEndsThatLaneThere()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var (race, timer, _, container) = await DemoRaceAsync(server);
            // Filled in by the dialog stub's Fill callback with the distances the dialog offered.
            var offered = new List<int>();
            // Registered before the command runs, so Fill acts as the operator: it records the
            // choices and picks 50 at once.
            container.RegisterInstance<IDialogService>(new TeamsAndAthletesTests.OperatorDialogs
                {
                    Fill = vm =>
                    {
                        var dialog = (ChangeLaneRaceDistanceViewModel)vm;
                        offered.AddRange(dialog.Distances);
                        dialog.SetDistanceCommand.Execute(50);
                    }
                })
                .Register<IChangeLaneRaceDistanceViewModel, ChangeLaneRaceDistanceViewModel>();

            // Event 5 (100 yards: four lengths); the lane's menu offers its distance once the session allows one.
            await race.ChangeEventHeatAsync(race.Events[4]);
            await Until(() => race.CurrentEvent?.EventNumber == 5);
            // A snapshot of the lane controllers, so the same objects are checked after later
            // pushes.
            var lanes = race.Lanes.ToList();
            // The menu command stays unavailable while the session's settings do not allow
            // per-lane distances.
            Assert.False(lanes[0].ChangeRaceDistanceCommand.CanExecute());
            // The settings are read with Session.Settings included, changed and sent back whole;
            // the controller hears of the change only through the timer's push.
            var settings = (await timer.GetSessionAsync(race.CurrentSession.Id, nameof(Session.Settings))).Settings;
            settings.AllowPerLaneDistanceSetting = true;
            await timer.UpdateSessionSettingsAsync(new UpdateSessionSettingsInfo(race.CourseId, race.CurrentSession.Id, settings));
            await Until(() => lanes[0].ChangeRaceDistanceCommand.CanExecute());

            lanes[0].ChangeRaceDistanceCommand.Execute();
            // Execute opens the dialog through the registered service; the lane's distance changes
            // only after the timer accepts 50.
            await Until(() => lanes[0].Lane.RaceDistance == 50);
            Assert.Equal(new[] { 25, 50 }, offered);

            // Two lengths end lane 1's race; lane 2 swims on.
            await timer.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(TimingEventEnd.Course, true, TimeSpan.Zero, race.CourseId));
            await Until(() => race.IsRunning);
            // Both lanes get the same touches at 30 s and 60 s; only lane 1's distance was cut to
            // 50.
            foreach (var lane in new[] { 1, 2 })
            {
                await Touch(timer, race, lane, 30);
                await Touch(timer, race, lane, 60);
            }

            // Waiting for lane 2's second split makes sure every injected touch was handled before
            // the finish checks.
            await Until(() => lanes[1].Lane.SplitTimes.Count == 2);
            // Lane 1's second touch is its finish, while lane 2 has two of its four lengths left,
            // so it has no finish and the race keeps running.
            Assert.Equal(TimeSpan.FromSeconds(60), lanes[0].Lane.OfficialFinishTime);
            Assert.Null(lanes[1].Lane.OfficialFinishTime);
            Assert.True(race.IsRunning);
        }

        [Fact]
        public void TheEventDialogOfALongCourseYardsPoolOffersCustomDistancesInStepsOf50()
        {
            // A long-course pool in yards: neither the metric nor the short-course flag is set.
            var dialog = new SetEventPropertiesViewModel(new TeamsAndAthletesTests.OperatorDialogs(), false, false);
            // For long-course yards, both the smallest custom distance and its step are 50.
            Assert.Equal((50, 50), (dialog.CustomMinimum, dialog.CustomInterval));
        }

        [Fact]
        public async Task ScoreboardNamesLoadedFromAFileReachTheTimerAndClearAgain()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var (race, timer, _, _) = await DemoRaceAsync(server);
            // A fresh temporary folder, deleted recursively in finally even when an assertion
            // fails.
            var folder = Directory.CreateTempSubdirectory();
            try
            {
                // Event 3: lanes 1 and 3 of heat 1 and lane 1 of heat 2 (ten lines a heat); the session has no event 99.
                var heatOne = new[] { "Swim, Ann            --SHK", "", "Dive, Bea            --SHK", "", "", "", "", "", "", "" };
                // The second file names event 99, which the session lacks, to show that such a
                // file adds nothing.
                var files = new[] { Path.Combine(folder.FullName, "E003.scb"), Path.Combine(folder.FullName, "E099.scb") };
                File.WriteAllLines(files[0], new[] { "#3 GIRLS 50 FREE" }.Concat(heatOne).Append("Kick, Cat --SHK"));
                File.WriteAllLines(files[1], new[] { "#99 MIXED 50 FREE", "Lost, Dan --SHK" });
                await race.LoadScoreboardNamesAsync(files);

                var meetId = race.CurrentSession.SwimMeetId;
                // Teams are read with their athletes included, and the athletes are keyed by id
                // for the lane lookups below.
                var athletes = (await timer.GetTeamsForMeetAsync(meetId, nameof(Team.Athletes))).SelectMany(t => t.Athletes).ToDictionary(a => a.Id);
                var heats = await timer.GetSwimHeatsForEventAsync(race.Events[2].Id, nameof(SwimHeat.Lanes));
                // Gives the athlete in that heat and lane as family, given, or null for an empty
                // lane.
                string Name(int heat, int lane) => heats.Single(h => h.HeatNumber == heat).Lanes.Single(l => l.LaneNumber == lane).AthleteId is int id
                    ? $"{athletes[id].FamilyName}, {athletes[id].GivenName}"
                    : null;
                // The padding spaces and the --SHK team suffix are not part of the stored names.
                Assert.Equal(new[] { "Swim, Ann", "Dive, Bea", "Kick, Cat" }, new[] { Name(1, 1), Name(1, 3), Name(2, 1) });
                // Still 8 events: the file for event 99 created none.
                Assert.Equal(8, (await timer.GetSwimEventsForSessionAsync(race.CurrentSession.Id)).Count);

                await race.ClearScoreboardNamesAsync();
                // Read again with heats and lanes included, across every event of the session and
                // not only event 3.
                var lanes = (await timer.GetSwimEventsForSessionAsync(race.CurrentSession.Id, "Heats.Lanes")).SelectMany(e => e.Heats).SelectMany(h => h.Lanes);
                // Clearing empties individual athletes and relay swimmers alike.
                Assert.All(lanes, l => Assert.True(l.AthleteId == null && l.RelayAthletes.Count == 0));
            }
            finally
            {
                folder.Delete(true);
            }
        }

        /// <summary>The client's race controller (from its container) on course 1 of the demo meet.</summary>
        private static async Task<(ClientRaceController, ISwimmingTimerClient, IEventAggregator, IContainerExtension)> DemoRaceAsync(TimingServer server)
        {
            // A new aggregator for each test, handed to the container so that tests can publish
            // shell events the controller hears.
            var events = new EventAggregator();
            var container = await server.ClientContainerAsync(events);
            var race = container.Resolve<ClientRaceController>();
            // Loads the demo session on course 1 before any test uses the controller.
            await race.SetCourseAsync(1);
            return (race, container.Resolve<ITimerClientManager>().GetCurrentConnection<ISwimmingTimerClient>(), events, container);
        }

        /// <summary>A pad touch at that race time, in the simulator clock's units.</summary>
        private static Task Touch(ISwimmingTimerClient timer, ClientRaceController race, int lane, double seconds) =>
            timer.SimulatorInjectEventAsync(new SimulatorInjectEventInfo(lane, TimingEventEnd.Near, TimingEventType.Lane, true,
                TimeSpan.FromTicks(TimeSpan.FromSeconds(seconds).Ticks / 2500), race.CourseId));

        /// <summary>
        /// Runs a synchronous condition through the server's asynchronous polling helper.
        /// </summary>
        private static Task Until(Func<bool> condition) => TimingServer.UntilAsync(() => Task.FromResult(condition()));
    }
}
