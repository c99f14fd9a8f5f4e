using System.Collections.Concurrent;
using System.Reflection;
using System.Windows.Input;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.ReportingData;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;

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
            var toolbar = new SettingsToolBarViewModel(null, null, events, commands);
            var changed = new List<string>();
            toolbar.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            // The toolbar opened with the defaults button (the parameter left out), then again without it.
            toolbar.OnNavigatedTo(new NavigationContext(null, new Uri("SettingsToolBar", UriKind.Relative),
                new NavigationParameters { { "from", "MainView" }, { "canGoBack", true } }));
            toolbar.OnNavigatedTo(new NavigationContext(null, new Uri("SettingsToolBar", UriKind.Relative),
                new NavigationParameters { { "from", "MainView" }, { "canGoBack", true }, { "ShowDefaultButton", false } }));
            Assert.Equal(new[] { nameof(SettingsToolBarViewModel.ShowDefaultsButton), nameof(SettingsToolBarViewModel.ShowDefaultsButton) }, changed);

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
            Assert.False(((ICommand)toolbar.SaveAndGoBackCommand).CanExecute(null));

            // Event/heat and home/guest swapped on the page, then saved as leaving the screen with "save" does.
            var mappings = page.ShadowSession.Settings.ScoreboardMappings;
            (mappings.Single(m => m.ChannelNumber == 14).MappedModule, mappings.Single(m => m.ChannelNumber == 15).MappedModule) = (13, 12);
            commands.SaveSettingsCommand.Execute(package);
            await timer.UpdateSessionSettingsAsync(new UpdateSessionSettingsInfo(1, sessionId, package.SessionSpecificSettings));

            var saved = (await timer.GetSessionAsync(sessionId, nameof(Session.Settings))).Settings;
            Assert.Equal(sessionId, saved.Id);
            Assert.Equal(SwimmingSettings.MaxCourses, saved.PerCourseLaneMappings.Count);
            Assert.Equal(new int?[] { 13, 12 }, saved.ScoreboardMappings.Where(m => m.ChannelNumber >= 14).OrderBy(m => m.ChannelNumber).Select(m => m.MappedModule));

            // Loaded again and a list cleared on the page: that counts as a change, so the toolbar offers to save.
            commands.LoadSettingsCommand.Execute(package);
            Assert.False(page.IsChanged);
            page.ShadowSession.Settings.ScoreboardMappings.Clear();
            Assert.True(page.IsChanged);
            Assert.True(((ICommand)toolbar.SaveAndGoBackCommand).CanExecute(null));
        }

        /// <summary>The scoreboard settings page's name formatting dialog closed with Cancel leaves the names' format and casing unset.</summary>
        [Fact]
        public void CancelledNameFormattingLeavesTheScoreboardNamesAsTheyWere()
        {
            var page = new ScoreboardSettingsViewModel(new CommandService(), new UnityContainerExtension(), null, new EventAggregator(),
                NullLogger<ScoreboardSettingsViewModel>.Instance, DispatchProxy.Create<IDialogService, Offline>());

            page.ShowNameFormattingCommand.Execute();
            Assert.Equal((NameFormat.None, NameCasing.None), (page.ShadowSession.Settings.NameFormat, page.ShadowSession.Settings.NameCasing));
        }

        /// <summary>
        /// With no timer connection (the search for the timer still going), the scoreboard settings page's time sync,
        /// unlock, revert and wireless change each log their failure: none reaches the UI thread unhandled.
        /// </summary>
        [Fact]
        public async Task ScoreboardPageActionsWithNoTimerConnectionLogTheirFailure()
        {
            var ui = new UiThread();
            var log = DispatchProxy.Create<ILogger<ScoreboardSettingsViewModel>, Offline>();
            var commands = new CommandService();
            ui.Post(_ =>
            {
                var page = new ScoreboardSettingsViewModel(commands, new UnityContainerExtension(),
                    DispatchProxy.Create<ITimerClientManager, Offline>(), new EventAggregator(), log, null);
                ((ICommand)page.SyncTimeOfDayCommand).Execute(null);
                ((ICommand)page.UnlockIH232Command).Execute(null);
                commands.RevertSettingsCommand.Execute(new SaveSettingsPackage());
                page.ShadowSettings.WirelessChannel++;
            }, null);

            await Until(() => ((Offline)(object)log).Errors + ui.Thrown.Count >= 4);
            Assert.Empty(ui.Thrown);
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

        /// <summary>
        /// The race report as Print builds it from a heat of the timer: the swimming lanes in order with their results,
        /// swimmers and teams (a relay's swimmers by family name).
        /// </summary>
        [Fact]
        public async Task RaceReportShowsTheSwimmingLanesWithTheirResultsSwimmersAndTeams()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var (race, timer) = await DemoRaceAsync(server);
            var teams = await timer.GetTeamsForMeetAsync(race.CurrentSession.SwimMeetId, nameof(Team.Athletes));
            var athletes = teams.SelectMany(t => t.Athletes).ToDictionary(a => a.Id);
            // Print runs in the client's program, whose resources hold the report layouts.
            Assembly.SetEntryAssembly(typeof(RaceDataViewModel).Assembly);

            // Raced: lane 3 won (a split disregarded, the finish touch no split), lane 2 disqualified, lane 1 no show,
            // lane 4 turned off, the others unused.
            var heat = await timer.GetSwimHeatAsync(race.CurrentHeat.Id, "Lanes.SplitTimes", "SwimEvent");
            heat.TimingResolution = TimingResolution.Hundredths;
            heat.FirstLane = FirstLane.One;
            var lanes = heat.Lanes.OrderBy(l => l.LaneNumber).ToList();
            lanes.ForEach(l => l.IsActive = l.LaneNumber <= 4);
            (lanes[0].PlaceAdjustments, lanes[1].PlaceAdjustments, lanes[1].Place, lanes[1].OfficialFinishTime, lanes[3].IsTurnedOff) =
                (PlaceAdjustmentFlags.NoShow, PlaceAdjustmentFlags.Disqualify, 1, TimeSpan.FromSeconds(58), true);
            (lanes[2].Place, lanes[2].OfficialFinishTime, lanes[2].BackupATime) = (1, TimeSpan.FromSeconds(59.876), TimeSpan.FromSeconds(59.91));
            lanes[2].SplitTimes = new()
            {
                new SplitTime { Length = 2, PadTime = TimeSpan.FromSeconds(59.876) },
                new SplitTime { Length = 1, PadTime = TimeSpan.FromSeconds(28.999) },
                new SplitTime { Length = 1, PadTime = TimeSpan.FromSeconds(27), DisregardThisSplit = true },
                new SplitTime { Length = int.MaxValue, PadTime = TimeSpan.FromSeconds(65) }
            };

            var rows = Rows(RaceDataViewModel.CreateRaceReport(heat));
            Assert.Equal(new[] { 0, 1, 2 }, rows.Select(r => r.LaneNumber));
            Assert.Equal(new[] { "NS", "DQ", "1" }, rows.Select(r => r.Place));
            Assert.Equal(("59.87", "28.99 59.87", "59.91", string.Empty), (rows[2].FinalTime, rows[2].Splits, rows[2].BackupTimes, rows[0].FinalTime));
            var swimmer = athletes[lanes[2].AthleteId!.Value];
            Assert.Equal((swimmer.FormattedName, teams.Single(t => t.Id == swimmer.TeamId).Abbreviation), (rows[2].Name, rows[2].Team));

            var relay = (await timer.GetSwimHeatsForEventAsync(race.Events[6].Id, "Lanes.SplitTimes", "SwimEvent"))[0];
            var row = Rows(RaceDataViewModel.CreateRaceReport(relay))[0];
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

        private static IList<RaceSummaryData> Rows(ReportViewerDataEx report) => (IList<RaceSummaryData>)report.DataSource.DataSource;

        private static Task Until(Func<bool> condition) => TimingServer.UntilAsync(() => Task.FromResult(condition()));

        /// <summary>
        /// Stands in for the timer connection while there is none, for the dialogs, each closed with Cancel (its callback
        /// gets it unconfirmed), and for the log, counting its errors.
        /// </summary>
        public class Offline : DispatchProxy
        {
            private int _errors;

            public int Errors => Volatile.Read(ref _errors);

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(IDialogService.ShowDialogFromViewModel))
                {
                    ((Delegate)args[1]).DynamicInvoke(args[0]);
                }
                else if (method.Name == nameof(ILogger.Log) && (LogLevel)args[0] == LogLevel.Error)
                {
                    Interlocked.Increment(ref _errors);
                }

                return null;
            }
        }

        /// <summary>The UI thread's context for the page's async void handlers: runs what is posted to it and keeps what that throws.</summary>
        private sealed class UiThread : SynchronizationContext
        {
            public ConcurrentQueue<Exception> Thrown { get; } = new();

            public override void Post(SendOrPostCallback d, object state)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                catch (Exception ex)
                {
                    Thrown.Enqueue(ex);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }
}
