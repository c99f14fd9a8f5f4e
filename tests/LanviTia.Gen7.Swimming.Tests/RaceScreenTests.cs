/*
 * Exercises the race controller and its lane controllers as the client's container makes them,
 * against a timing server started either with the demo meet or empty with a generated five-event
 * session. The demo test follows one race from choosing an event and heat, through the start,
 * touches, places and a disqualification, to the reset. The theory and the heat test check the
 * navigation commands over a session built by SessionRaceAsync. Every change reaches the
 * controller through the timer's pushes, so each step polls with Until, and WalkAsync records
 * event numbers for as long as a navigation command can run. The theory sets the static
 * ClientConstants.CurrentCourseId back to 1 in finally, so the course it chose does not carry into
 * other tests.
 */
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>The race screen's controllers (ClientRaceController, ClientLaneController) as the client's container makes them, against Gen7Server.</summary>
    public class RaceScreenTests
    {
        [Fact]
        public async Task DemoRaceReachesTheLanesFromChoiceToReset()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var events = new EventAggregator();
            var container = await server.ClientContainerAsync(events);
            var race = container.Resolve<ClientRaceController>();
            var timer = container.Resolve<ITimerClientManager>().GetCurrentConnection<ISwimmingTimerClient>();
            await race.SetCourseAsync(1);
            // The controller's session is the demo one, and it is the same instance the container
            // hands out under ClientConstants.CurrentSession.
            Assert.Equal("Demo", race.CurrentSession.Tag);
            Assert.Same(race.CurrentSession, container.Resolve<Session>(ClientConstants.CurrentSession));

            // Event 3 (girls 50 free: two lengths), heat 2; lane 2 turned off.
            await race.ChangeEventHeatAsync(race.Events[2], 2);
            // Polls for both the event and the heat, since the pushes can arrive separately.
            await Until(() => race.CurrentEvent?.EventNumber == 3 && race.CurrentHeat.HeatNumber == 2);
            var lanes = race.Lanes.ToList();
            // One lane controller for each lane of the current heat.
            Assert.Equal(race.CurrentHeat.Lanes.Count, lanes.Count);
            lanes[1].ToggleOnOffCommand.Execute();
            // The lane shows as turned off only after the timer's push.
            await Until(() => lanes[1].IsTurnedOff);

            // The demo race's start: the simulator's start input at clock 0.
            await timer.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(TimingEventEnd.Course, true, TimeSpan.Zero, race.CourseId));
            // A RunningTime past zero shows that the clock is moving, not just that the running
            // flag is set.
            await Until(() => race.IsRunning && race.RunningTime > TimeSpan.Zero);
            // While the race runs, event navigation and turning lanes on or off are disabled.
            Assert.False(race.NextEventCommand.CanExecute());
            Assert.False(lanes[0].ToggleOnOffCommand.CanExecute());

            // Every lane swimming touches at 30 s and finishes, lane 3 first.
            foreach (var lane in lanes.Where(l => !l.IsTurnedOff))
            {
                // Finishes are lane 3 at 58.5 s and otherwise 60 s plus the lane number, so lane 1
                // finishes at 61 and lane 4 at 64; the places follow these times.
                await Touch(timer, race, lane.LaneNumber, 30);
                await Touch(timer, race, lane.LaneNumber, lane.LaneNumber == 3 ? 58.5 : 60 + lane.LaneNumber);
            }

            // Waits until the race is finished and every active lane is placed; lane 2, turned
            // off, never gets a place.
            await Until(() => race.IsFinished && lanes.All(l => l.IsTurnedOff || l.Lane.Place != null));
            Assert.False(race.IsRunning);
            Assert.Equal(1, lanes[2].Lane.Place);
            Assert.Equal(2, lanes[0].Lane.Place);
            Assert.Equal(TimeSpan.FromSeconds(61), lanes[0].Lane.OfficialFinishTime);
            // Both pad touches are kept as splits, and the last one is also the official finish.
            Assert.Equal(new TimeSpan?[] { TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(61) }, lanes[0].Lane.SplitTimes.Select(s => s.PadTime));
            // No touches were sent for the turned-off lane, so it has no finish.
            Assert.Null(lanes[1].Lane.OfficialFinishTime);

            // The winner disqualified: lane 1 moves up.
            lanes[2].DisqualifyCommand.Execute();
            // A disqualified lane loses its place and the rest are placed again, so lane 1 moves
            // from 2 to 1.
            await Until(() => lanes[2].Lane.IsDisqualified && lanes[0].Lane.Place == 1);
            Assert.Null(lanes[2].Lane.Place);

            // The shell's reset: the next race (event 4, heat 1) comes up with its lanes and the navigation again.
            events.GetEvent<SendRaceResetToServerEvent>().Publish(new RaceResetEventInfo(race.CourseId, false, 0));
            // The reset moves past event 3's last heat, heat 2, to event 4, heat 1.
            await Until(() => race.IsReset && race.CurrentEvent.EventNumber == 4 && race.CurrentHeat.HeatNumber == 1);
            Assert.Equal(TimeSpan.Zero, race.RunningTime);
            // The new race's lanes start with no finish times.
            Assert.All(race.Lanes, l => Assert.Null(l.Lane.OfficialFinishTime));
            Assert.True(race.NextEventCommand.CanExecute());
        }

        /// <summary>Girls, Men, Boys, Women, Mixed: with a skip mode each course steps through one age group's events only.</summary>
        [Theory]
        [InlineData(SessionEventSkipMode.None, PoolModes.Short25M, new[] { 1, 2, 3, 4, 5 })]
        [InlineData(SessionEventSkipMode.SkipOpposite, PoolModes.Short25M, new[] { 1, 3 })]
        [InlineData(SessionEventSkipMode.SkipOpposite, PoolModes.Long50M, new[] { 2, 4 })]
        [InlineData(SessionEventSkipMode.SkipSame, PoolModes.Short25M, new[] { 2, 4 })]
        [InlineData(SessionEventSkipMode.SkipSame, PoolModes.Long50M, new[] { 1, 3 })]
        public async Task EventNavigationStepsThroughTheShownEventsAndStopsAtTheEnds(SessionEventSkipMode mode, PoolModes course, int[] shown)
        {
            // An empty server, since SessionRaceAsync builds the meet.
            await using var server = await TimingServer.StartAsync();
            // The pool mode's numeric value is used as the course id.
            var (race, timer) = await SessionRaceAsync(server, (int)course);
            try
            {
                // The skip mode set on the session's settings reaches the controller through the timer's push.
                var settings = (await timer.GetSessionAsync(race.CurrentSession.Id, nameof(Session.Settings))).Settings;
                settings.EventSkipMode = mode;
                await timer.UpdateSessionSettingsAsync(new UpdateSessionSettingsInfo(race.CourseId, race.CurrentSession.Id, settings));
                // Waits for the pushed settings, then refreshes the controller so that the
                // navigation below sees the new skip mode.
                await Until(() => race.CurrentSession.Settings.EventSkipMode == mode);
                await race.RefreshAsync();

                // The timer starts at the session's first heat; going back ends at the first shown event.
                Assert.Equal(shown.Where(n => n != 1), await WalkAsync(race, race.NextEventCommand));
                Assert.Equal(shown.Reverse().Skip(1), await WalkAsync(race, race.PreviousEventCommand));
            }
            finally
            {
                ClientConstants.CurrentCourseId = 1;
            }
        }

        [Fact]
        public async Task HeatNavigationStopsAtTheEventsFirstAndLastHeat()
        {
            await using var server = await TimingServer.StartAsync();
            var (race, _) = await SessionRaceAsync(server, 1);
            // The new session starts on heat 1 of event 1, where there is no previous heat.
            Assert.Equal(1, race.CurrentHeat.HeatNumber);
            Assert.False(race.PreviousHeatCommand.CanExecute());

            race.NextHeatCommand.Execute();
            await Until(() => race.CurrentHeat.HeatNumber == 2);
            // Heat 2 is event 1's last heat, so next-heat stops there instead of moving on to
            // event 2.
            Assert.False(race.NextHeatCommand.CanExecute());
            Assert.Equal(1, race.CurrentEvent.EventNumber);
            // The heat list holds only the current event's heats.
            Assert.Equal(new[] { 1, 2 }, race.Heats.Select(h => h.HeatNumber));

            race.PreviousHeatCommand.Execute();
            await Until(() => race.CurrentHeat.HeatNumber == 1);
        }

        /// <summary>A controller (from the client's container) on a new session of five events of two heats each.</summary>
        private static async Task<(ClientRaceController, ISwimmingTimerClient)> SessionRaceAsync(TimingServer server, int courseId)
        {
            var container = await server.ClientContainerAsync(new EventAggregator());
            var timer = container.Resolve<ITimerClientManager>().GetCurrentConnection<ISwimmingTimerClient>();
            var session = new Session { SessionNumber = 1 };
            // Five events, one per gender in this order, each 50 long with heats 1 and 2, and with
            // Order equal to EventNumber.
            var genders = new[] { Gender.Girls, Gender.Men, Gender.Boys, Gender.Women, Gender.Mixed };
            session.Events.AddRange(genders.Select((g, i) => new SwimEvent
            {
                EventNumber = i + 1, Order = i + 1, Gender = g, Distance = 50,
                Heats = { new SwimHeat { HeatNumber = 1 }, new SwimHeat { HeatNumber = 2 } }
            }));
            // The meet is written to the timer for the given course, then read back with its
            // sessions to learn the new session's id.
            await timer.UpdateSwimMeetAsync(new UpdateSwimMeetInfo(courseId, new SwimMeet { Title = "Skip", Sessions = { session } }));
            // Single holds because the server started empty, so this meet is the only one.
            var meet = await timer.GetSwimMeetAsync((await timer.GetAllSwimMeetsAsync()).Single().Id, nameof(SwimMeet.Sessions));

            var race = container.Resolve<ClientRaceController>();
            await race.SetCourseAsync(courseId);
            await race.ChangeSessionAsync(meet.Sessions.Single().Id);
            // Waits until all five events are loaded and event 1 is current.
            await Until(() => race.CurrentEvent?.EventNumber == 1 && race.Events.Count == 5);
            return (race, timer);
        }

        /// <summary>The event numbers the command goes through until it is no longer available.</summary>
        private static async Task<List<int>> WalkAsync(ClientRaceController race, Prism.Commands.DelegateCommand command)
        {
            var visited = new List<int>();
            // Stops once CanExecute turns false at the last shown event in that direction.
            while (command.CanExecute())
            {
                // The event is compared by id, and each step waits for it to change before
                // recording, so each command counts exactly one move.
                var from = race.CurrentEvent.Id;
                command.Execute();
                await Until(() => race.CurrentEvent?.Id != from);
                visited.Add(race.CurrentEvent.EventNumber);
            }

            return visited;
        }

        /// <summary>A pad touch at that race time, in the simulator clock's units as the demo race sends it.</summary>
        private static Task Touch(ISwimmingTimerClient timer, ClientRaceController race, int lane, double seconds) =>
            timer.SimulatorInjectEventAsync(new SimulatorInjectEventInfo(lane, TimingEventEnd.Near, TimingEventType.Lane, true,
                TimeSpan.FromTicks(TimeSpan.FromSeconds(seconds).Ticks / 2500), race.CourseId));

        /// <summary>
        /// Runs a synchronous condition through the server's asynchronous polling helper.
        /// </summary>
        private static Task Until(Func<bool> condition) => TimingServer.UntilAsync(() => Task.FromResult(condition()));
    }
}
