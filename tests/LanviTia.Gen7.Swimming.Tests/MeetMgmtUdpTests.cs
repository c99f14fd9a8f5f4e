/*
 * Plays a meet-management program over UDP against the client's meet-management service, which the
 * Client helper resolves by type name from the client assembly and opens on a free loopback port.
 * Each test sends CRLF-joined ASCII datagrams from its own loopback UdpClient and reads the
 * service's replies on that same sender. What reached the timer is checked either through the
 * timer connection or through the server's TimerStore. The service sends a new sender a start-list
 * request for the current race, and sends the latest sender another when the race changes. Results
 * and team scores reach the timer in batches of at most 20 lines, ended by an empty completion
 * batch.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.MMConnections.Services;
using LanviTia.Gen7.Swimming.TimerStandIn;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>
    /// The client's meet-management UDP service (003) on a loopback port, with the demo meet's Gen7Server (its first
    /// heat current) and a meet-management program played by a UDP sender on 127.0.0.1.
    /// </summary>
    public class MeetMgmtUdpTests
    {
        /// <summary>
        /// Bounds every wait for a reply, so a missing datagram fails the test instead of hanging
        /// it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        [Fact]
        public async Task StartListAndResultsReachTheTimerAndTheRaceStartListIsAskedOfTheSender()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            await using var client = await Client.StartAsync(server);
            using var sender = Sender();

            // A header STARTLIST|1|1, matching the request's event and heat, then one line per
            // swimmer: lane|family, given|team.
            Send(sender, client.Port, "STARTLIST|1|1", "1|Lee, Ann|SHK", "2|Kim, Bo|SHK");
            // A new sender is asked at once for the start list of the current race.
            Assert.Equal("REQ|STARTLIST|1|1\r\n", await ReceiveAsync(sender));
            // The test has no event to wait on, so it polls until team SHK holds both swimmers.
            await TimingServer.UntilAsync(async () => (await client.Timer.GetTeamsForMeetAsync(client.Race.CurrentSession.SwimMeetId,
                nameof(Team.Athletes))).Any(t => t.Abbreviation == "SHK" && t.Athletes.Count == 2));

            // Lines builds "i|Swimmer i|SHK|2:0d.00" for i from 1 to 45, where d is the last digit
            // of i; for example, i = 13 gives 2:03.00.
            Send(sender, client.Port, new[] { "RESULTS|1|2|1|Girls 200 Free" }.Concat(Lines(45, i => $"{i}|Swimmer {i}|SHK|2:0{i % 10}.00")).ToArray());
            // Waits for four updates: the 45 lines split 20, 20 and 5, then an empty update that
            // marks the set complete.
            var results = await client.MeetMgmtDataAsync<CompleteResultsUpdatedEventInfo>(4);
            Assert.Equal(new[] { 20, 20, 5, 0 }, results.Select(r => r.Results.ResultLines.Count));
            Assert.Equal(new[] { false, false, false, true }, results.Select(r => r.IsComplete));
            // Every batch carries the header's event, round, through-heat and title, not only the
            // first.
            Assert.All(results, r => Assert.Equal((1, EventRound.Final, 1, "Girls 200 Free"),
                (r.Results.EventNumber, r.Results.EventRound, r.Results.ThroughHeat, r.Results.Title)));

            // The next race's start list is asked of the same sender (once: its later datagrams asked for nothing).
            await client.Race.ChangeEventHeatAsync(client.Race.CurrentEvent, 2);
            // Heat 2 of the same event makes the service ask for that race's start list, and the
            // reply reaches this sender because it is still the latest.
            Assert.Equal("REQ|STARTLIST|1|2\r\n", await ReceiveAsync(sender));
        }

        [Theory]
        [InlineData(0, new[] { 0 })]
        [InlineData(20, new[] { 20, 0 })]
        [InlineData(21, new[] { 20, 1, 0 })]
        public async Task TeamScoresGoToTheTimerInBatchesOf20ThenTheCompletionMarker(int teams, int[] batches)
        {
            await using var server = await TimingServer.StartAsync("Demo");
            await using var client = await Client.StartAsync(server);
            using var sender = Sender();

            // The header's fields come back below as ScoreThru 12 and Women; team i scores 100 - i
            // + 0.5, so team 1 scores 99.5.
            Send(sender, client.Port, new[] { "TEAMSCORES|1|12" }.Concat(Lines(teams, i => $"{i}|Team {i}|{100 - i}.5")).ToArray());

            var scores = await client.MeetMgmtDataAsync<TeamScoresUpdatedEventInfo>(batches.Length);
            Assert.Equal(batches, scores.Select(s => s.TeamScores.Scores.Count));
            // Only the last update is marked complete.
            Assert.Equal(batches.Select((_, i) => i == batches.Length - 1), scores.Select(s => s.IsComplete));
            Assert.All(scores, s => Assert.Equal((12, Gender.Women), (s.TeamScores.ScoreThru, s.TeamScores.Gender)));
        }

        [Fact]
        public async Task RequestsGoToTheLatestSenderAndADatagramOfNothingKnownIsSkipped()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            await using var client = await Client.StartAsync(server);
            using var first = Sender();
            using var second = Sender();

            // HELLO is no known message, yet the service still answers the new sender with its
            // start-list request.
            Send(first, client.Port, "HELLO");
            Assert.Equal("REQ|STARTLIST|1|1\r\n", await ReceiveAsync(first));
            // A second sender becomes the latest one and is asked in turn.
            Send(second, client.Port, "STARTLIST|1|1", "3|Ito, Cy|ORC");
            Assert.Equal("REQ|STARTLIST|1|1\r\n", await ReceiveAsync(second));
            // The listener kept going after the unknown datagram: the second sender's start list reached the timer.
            await TimingServer.UntilAsync(async () => (await client.Timer.GetTeamsForMeetAsync(client.Race.CurrentSession.SwimMeetId))
                .Any(t => t.Abbreviation == "ORC"));

            await client.Race.ChangeEventHeatAsync(client.Race.CurrentEvent, 2);
            Assert.Equal("REQ|STARTLIST|1|2\r\n", await ReceiveAsync(second));
            // An Available count of 0 shows that nothing more went to the first sender.
            Assert.Equal(0, first.Available);
        }

        [Fact]
        public async Task ResultsAndScoresTheTimerCannotTakeEndNeitherTheClientNorItsListening()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            await using var client = await Client.StartAsync(server);
            using var first = Sender();
            using var second = Sender();
            // Stopping the server's app cuts the client's timer connection while the client's UDP
            // service stays open.
            await server.App.StopAsync();
            // Waits until the client sees the disconnect, so the sends below meet a missing timer.
            await TimingServer.UntilAsync(() => Task.FromResult(!client.Timer.IsConnected));

            // With the timer gone, the results and scores are lost (and logged), and the listener still answers a new sender.
            Send(first, client.Port, "RESULTS|1|2|1|Girls 200 Free", "1|Swimmer 1|SHK|2:01.00");
            Assert.Equal("REQ|STARTLIST|1|1\r\n", await ReceiveAsync(first));
            Send(first, client.Port, "TEAMSCORES|1|12", "1|Team 1|99.5");
            Send(second, client.Port, "HELLO");
            // The answer to the second sender shows that the listener kept going after both
            // forwards failed.
            Assert.Equal("REQ|STARTLIST|1|1\r\n", await ReceiveAsync(second));
        }

        /// <summary>
        /// Port 0 lets the operating system pick a free loopback port for each sender.
        /// </summary>
        private static UdpClient Sender() => new(new IPEndPoint(IPAddress.Loopback, 0));

        /// <summary>
        /// Numbers the lines from 1, so the first line is line(1).
        /// </summary>
        private static IEnumerable<string> Lines(int count, Func<int, string> line) => Enumerable.Range(1, count).Select(line);

        private static void Send(UdpClient sender, int port, params string[] lines)
        {
            // Lines are joined with CRLF and encoded as ASCII into a single datagram.
            var bytes = Encoding.ASCII.GetBytes(string.Join("\r\n", lines));
            sender.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        private static async Task<string> ReceiveAsync(UdpClient sender) =>
            Encoding.ASCII.GetString((await sender.ReceiveAsync().WaitAsync(Timeout)).Buffer);

        /// <summary>The client's container with its race loaded from the timer and the UDP service open on a free loopback port.</summary>
        private sealed class Client : IAsyncDisposable
        {
            /// <summary>
            /// Kept so that MeetMgmtDataAsync can reach the server's TimerStore.
            /// </summary>
            private TimingServer _server;
            private BaseMeetMgmtAlphaService _service;

            public int Port { get; private set; }

            public ClientRaceController Race { get; private set; }

            public ISwimmingTimerClient Timer { get; private set; }

            public static async Task<Client> StartAsync(TimingServer server)
            {
                var container = await server.ClientContainerAsync(new EventAggregator());
                var client = new Client { _server = server, Race = container.Resolve<ClientRaceController>() };
                client.Timer = container.Resolve<ITimerClientManager>().GetCurrentConnection<ISwimmingTimerClient>();
                // The start-list requests depend on the race's first event and heat being current,
                // which is asserted next.
                await client.Race.LoadAsync();
                Assert.Equal((1, 1), (client.Race.CurrentEvent.EventNumber, client.Race.CurrentHeat.HeatNumber));

                // The probe socket binds port 0 to learn a free port and is disposed at once, so
                // that the service can bind that port.
                using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    client.Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                }

                // The service type is looked up by its full name in the assembly that holds
                // LicensingService, then resolved from the container.
                var type = typeof(LicensingService).Assembly.GetType("LanviTia.Gen7.Swimming.ClientWin32.Services.MeetMgmtAlphaUdpService_Client");
                client._service = (BaseMeetMgmtAlphaService)container.Resolve(type);
                // The port is set first and the service opened afterwards; both report success as
                // true.
                Assert.True(await client._service.ChangePort(client.Port));
                Assert.True(await client._service.Open());
                return client;
            }

            /// <summary>What the timer kept of meet management's data of that kind, once it has that many.</summary>
            public async Task<List<T>> MeetMgmtDataAsync<T>(int count)
            {
                // The server's TimerStore holds the meet-management updates the timer accepted,
                // guarded by its Sync lock.
                var store = _server.App.Services.GetRequiredService<TimerStore>();
                List<T> Kept()
                {
                    // Copied under the store's lock, so the copy is never taken while the server
                    // is changing the list.
                    lock (store.Sync)
                    {
                        return store.MeetMgmtData.OfType<T>().ToList();
                    }
                }

                await TimingServer.UntilAsync(() => Task.FromResult(Kept().Count >= count));
                // After the count is reached, a 200 ms pause lets any extra update arrive, so the
                // tests' exact counts also catch one update too many.
                await Task.Delay(200);
                return Kept();
            }

            public async ValueTask DisposeAsync()
            {
                // Closes the listener and then disposes the service; the server belongs to the
                // test, which disposes it.
                await _service.Close();
                _service.Dispose();
            }
        }
    }
}
