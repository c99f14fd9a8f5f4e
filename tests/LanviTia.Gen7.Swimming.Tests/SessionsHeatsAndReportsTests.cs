using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>
    /// Sessions, heats and race data as the client's code (race controller, scoreboard settings page, race report rows)
    /// gets them from Gen7Server and hands its changes back.
    /// </summary>
    public class SessionsHeatsAndReportsTests
    {
        [Fact]
        public async Task SessionSettingsSavedByTheSettingsPageReachTheTimerAndComeBack()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var events = new EventAggregator();
            var container = await server.ClientContainerAsync(events);
            await container.Resolve<ClientRaceController>().SetCourseAsync(1);
            var manager = container.Resolve<ITimerClientManager>();
            var timer = manager.GetCurrentConnection<ISwimmingTimerClient>();
            var commands = new CommandService();
            var page = new ScoreboardSettingsViewModel(commands, container, manager, events, NullLogger<ScoreboardSettingsViewModel>.Instance, null);

            // Loaded as the settings screen loads the current session: with its lane and scoreboard mappings.
            var sessionId = container.Resolve<Session>(ClientConstants.CurrentSession).Id;
            var package = new SaveSettingsPackage
            {
                SwimmingSettings = await timer.GetSwimmingSettingsAsync(),
                SessionSpecificSettings = (await timer.GetSessionAsync(sessionId, "Settings", "Settings.ScoreboardMappings",
                    "Settings.PerCourseLaneMappings")).Settings
            };
            commands.LoadSettingsCommand.Execute(package);
            Assert.Equal(8, page.LanesInPool);

            // Event/heat and home/guest swapped on the page, then saved as leaving the screen with "save" does.
            var mappings = page.ShadowSession.Settings.ScoreboardMappings;
            (mappings.Single(m => m.ChannelNumber == 14).MappedModule, mappings.Single(m => m.ChannelNumber == 15).MappedModule) = (13, 12);
            commands.SaveSettingsCommand.Execute(package);
            await timer.UpdateSessionSettingsAsync(new UpdateSessionSettingsInfo(1, sessionId, package.SessionSpecificSettings));

            var saved = (await timer.GetSessionAsync(sessionId, nameof(Session.Settings))).Settings;
            Assert.Equal(sessionId, saved.Id);
            Assert.Equal(SwimmingSettings.MaxCourses, saved.PerCourseLaneMappings.Count);
            Assert.Equal(new int?[] { 13, 12 }, saved.ScoreboardMappings.Where(m => m.ChannelNumber >= 14).OrderBy(m => m.ChannelNumber).Select(m => m.MappedModule));
        }

        [Fact]
        public async Task AChangedEventDistanceFinishesTheRaceAtTheNewDistance()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var (race, timer) = await DemoRaceAsync(server);
            Assert.Equal(8, race.CurrentHeat.Lengths);

            // Event 1 (200 yards) made a 50, its session's sequence sent in the timer's three stages as the client sends it.
            var sessionId = race.CurrentSession.Id;
            var sequence = await timer.GetSwimEventsForSessionAsync(sessionId);
            sequence[0].Distance = 50;
            await timer.UpdateEventsSequenceForSessionAsync(new(sessionId, null, EventSequenceUpdateStage.ClearExistingSequences));
            await timer.UpdateEventsSequenceForSessionAsync(new(sessionId, sequence, EventSequenceUpdateStage.UpdateSequences));
            await timer.UpdateEventsSequenceForSessionAsync(new(sessionId, null, EventSequenceUpdateStage.FinalizePhasingIndexes));
            await Until(() => race.CurrentHeat.Lengths == 2);

            await StartAsync(timer, race);
            foreach (var lane in race.Lanes.ToList())
            {
                await Touch(timer, race, lane.LaneNumber, 30);
                await Touch(timer, race, lane.LaneNumber, 60 + lane.LaneNumber);
            }

            await Until(() => race.IsFinished);
        }

        [Fact]
        public async Task ABackupTimeEditKeepsTheFinish()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var (race, timer) = await DemoRaceAsync(server);
            await race.ChangeEventHeatAsync(race.Events[2]);
            await Until(() => race.CurrentEvent.EventNumber == 3);
            await StartAsync(timer, race);
            var lane = race.Lanes[0];
            await Touch(timer, race, 1, 30);
            await Touch(timer, race, 1, 61);
            await Until(() => lane.Lane.OfficialFinishTime == TimeSpan.FromSeconds(61));

            // Backup B edited in race data: the type the race data screen sends for it.
            var backup = TimeSpan.FromSeconds(61.2);
            await timer.UpdateRaceLaneTimeAsync(new UpdateRaceLaneTimeInfo(race.CurrentHeat.Id, lane.Lane.Id, backup, TimingEventType.BackupFinish2));
            await Until(() => lane.Lane.BackupBTime == backup);
            Assert.Equal(TimeSpan.FromSeconds(61), lane.Lane.OfficialFinishTime);
            Assert.Null(lane.Lane.BackupATime);
        }

        [Fact]
        public async Task ASessionWithoutEventsBecomesCurrentWithNoRace()
        {
            await using var server = await TimingServer.StartAsync();
            var container = await server.ClientContainerAsync(new EventAggregator());
            var timer = container.Resolve<ITimerClientManager>().GetCurrentConnection<ISwimmingTimerClient>();
            var race = container.Resolve<ClientRaceController>();
            await race.SetCourseAsync(1);
            await timer.UpdateSwimMeetAsync(new UpdateSwimMeetInfo(1, new SwimMeet { Title = "Empty", Sessions = { new Session { SessionNumber = 1 } } }));
            var meet = await timer.GetSwimMeetAsync((await timer.GetAllSwimMeetsAsync()).Single().Id, nameof(SwimMeet.Sessions));

            await race.ChangeSessionAsync(meet.Sessions.Single().Id);
            await Until(() => race.CurrentSession?.Id == meet.Sessions.Single().Id);
            Assert.Same(race.CurrentSession, container.Resolve<Session>(ClientConstants.CurrentSession));
            Assert.Equal(SwimmingSettings.MaxCourses, race.CurrentSession.Settings.PerCourseLaneMappings.Count);
            Assert.Null(race.CurrentEvent);
            Assert.Null(race.CurrentHeat);
            Assert.Empty(race.Lanes);
        }

        /// <summary>Rows of the race report as race data prints an event's heats: the lanes' swimmers and their teams.</summary>
        [Fact]
        public async Task RaceReportRowsNameTheSwimmersAndTheirTeams()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var (race, timer) = await DemoRaceAsync(server);
            var teams = await timer.GetTeamsForMeetAsync(race.CurrentSession.SwimMeetId, nameof(Team.Athletes));
            var athletes = teams.SelectMany(t => t.Athletes).ToDictionary(a => a.Id);

            var heat = await timer.GetSwimHeatAsync(race.CurrentHeat.Id, "Lanes.SplitTimes", "SwimEvent");
            var row = heat.GetRaceSummaryData()[0];
            var swimmer = athletes[heat.Lanes.Single(l => l.LaneNumber == 1).AthleteId!.Value];
            Assert.Equal((swimmer.FormattedName, teams.Single(t => t.Id == swimmer.TeamId).Abbreviation), (row.Name, row.Team));

            var relay = (await timer.GetSwimHeatsForEventAsync(race.Events[6].Id, "Lanes.SplitTimes", "SwimEvent"))[0];
            row = relay.GetRaceSummaryData()[0];
            var legs = relay.Lanes.Single(l => l.LaneNumber == 1).RelayAthletes.Select(r => athletes[r.AthleteId!.Value]).ToList();
            Assert.Equal(string.Join(", ", legs.Select(a => a.FamilyName)), row.Name);
            Assert.Equal(teams.Single(t => t.Id == legs[0].TeamId).Abbreviation, row.Team);
        }

        /// <summary>The demo meet's race on course 1 in a controller from the client's container.</summary>
        private static async Task<(ClientRaceController, ISwimmingTimerClient)> DemoRaceAsync(TimingServer server)
        {
            var container = await server.ClientContainerAsync(new EventAggregator());
            var race = container.Resolve<ClientRaceController>();
            await race.SetCourseAsync(1);
            return (race, container.Resolve<ITimerClientManager>().GetCurrentConnection<ISwimmingTimerClient>());
        }

        private static async Task StartAsync(ISwimmingTimerClient timer, ClientRaceController race)
        {
            await timer.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(TimingEventEnd.Course, true, TimeSpan.Zero, race.CourseId));
            await Until(() => race.IsRunning);
        }

        /// <summary>A pad touch at that race time, in the simulator clock's units.</summary>
        private static Task Touch(ISwimmingTimerClient timer, ClientRaceController race, int lane, double seconds) =>
            timer.SimulatorInjectEventAsync(new SimulatorInjectEventInfo(lane, TimingEventEnd.Near, TimingEventType.Pad, true,
                TimeSpan.FromTicks(TimeSpan.FromSeconds(seconds).Ticks / 2500), race.CourseId));

        private static Task Until(Func<bool> condition) => TimingServer.UntilAsync(() => Task.FromResult(condition()));
    }
}
