using System.Text;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Tests
{
    public class TimerConnectionTests
    {
        [Fact]
        public async Task ClientWorksTheTimerAndReceivesItsPushes()
        {
            await using var server = await TimingServer.StartAsync();
            var events = new EventAggregator();
            var manager = await server.ConnectAsync(events);
            var timer = manager.GetCurrentConnection<ISwimmingTimerClient>();
            Assert.True(timer.IsConnected);
            Assert.NotNull(timer.ServerInfo.SerialNumber);

            // A meet written and read back, the session with its meet as the include asks.
            await timer.UpdateSwimMeetAsync(new UpdateSwimMeetInfo(1, new SwimMeet { Title = "County", Sessions = { new Session { SessionNumber = 1 } } }));
            var meet = Assert.Single(await timer.GetAllSwimMeetsAsync());
            var session = Assert.Single((await timer.GetSwimMeetAsync(meet.Id, nameof(SwimMeet.Sessions))).Sessions);
            Assert.Equal("County", (await timer.GetSessionAsync(session.Id, nameof(Session.SwimMeet))).SwimMeet.Title);

            var paceClock = manager.GetCurrentConnection<IPaceClockTimerClient>();
            var workoutId = await paceClock.PaceClockCreateNewWorkoutAsync(new PaceClockCreateNewWorkoutRequest("Sprints", DateTime.Today));
            Assert.Equal("Sprints", (await paceClock.PaceClockGetWorkoutAsync(new PaceClockGetWorkoutRequest(workoutId))).Description);

            // The client's manual start and reset go to the timer, whose pushes come back as events.
            var started = TimingServer.NextAsync<RaceStartedEvent, RaceStartedEventInfo>(events);
            var running = TimingServer.NextAsync<RunningTimeUpdatedEvent, RunningTimeUpdatedEventInfo>(events);
            events.GetEvent<ManualStartEvent>().Publish(true);
            await started;
            await running;
            Assert.True(await timer.GetRaceRunningStatusAsync());

            var reset = TimingServer.NextAsync<RaceResetEvent, RaceResetEventInfo>(events);
            events.GetEvent<SendRaceResetToServerEvent>().Publish(new RaceResetEventInfo(ClientConstants.CurrentCourseId, false, 0));
            Assert.Equal(ClientConstants.CurrentCourseId, (await reset).CourseId);
            Assert.False(await timer.GetRaceRunningStatusAsync());
        }

        [Fact]
        public async Task LicenceFileStreamsToTheTimerAndBack()
        {
            await using var server = await TimingServer.StartAsync();
            var timer = (await server.ConnectAsync(new EventAggregator())).GetCurrentConnection<ISwimmingTimerClient>();
            Assert.Empty(await ReadAsync(timer.GetLicenseFileAsync()));

            var licence = Encoding.UTF8.GetBytes(new string('L', 2500));
            await timer.UpdateLicenseFileAsync(new MemoryStream(licence).ToAsyncEnumerable());

            Assert.Equal(licence, await ReadAsync(timer.GetLicenseFileAsync()));
        }

        [Fact]
        public async Task ManagerFollowsTheTimerAddressInTheSettings()
        {
            await using var first = await TimingServer.StartAsync();
            await using var second = await TimingServer.StartAsync("Demo");
            var settings = first.ClientSettings();
            var manager = await first.ConnectAsync(new EventAggregator(), settings);
            Assert.Empty(await manager.GetCurrentConnection<ISwimmingTimerClient>().GetAllSwimMeetsAsync());

            settings.Server = second.ClientSettings().Server;
            Assert.True(await manager.ConnectAsync());

            Assert.Single(await manager.GetCurrentConnection<ISwimmingTimerClient>().GetAllSwimMeetsAsync());
        }

        private static async Task<byte[]> ReadAsync(IAsyncEnumerable<DataPacket> packets)
        {
            var bytes = new List<byte>();
            await foreach (var (_, _, data) in packets)
            {
                bytes.AddRange(data);
            }

            return bytes.ToArray();
        }
    }
}
