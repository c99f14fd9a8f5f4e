/*
 * Checks the client's connection and licensing path end to end against a TimingServer started
 * in-process. The manager, the event aggregator and the licensing service are wired into a Unity
 * container as the client registers them, so the licensing service sees the same manager and
 * events. The test first asks for a licence with no connection, then connects, waits for the
 * licence-changed event, and reads back the feature list and the licence file stored on the timer.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>
    /// The client's connection manager in "auto" mode and its licensing service (003), registered as its App does, with the
    /// refusing licence server and Gen7Server.
    /// </summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Bounds both the connect and the wait for the licence event, so a broken path fails after
        /// 15 seconds instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        [Fact]
        public async Task AutoModeFindsGen7ServerAndEachConnectionRefreshesTheLicenceWhichStaysEmpty()
        {
            await using var server = await TimingServer.StartAsync();
            var events = new EventAggregator();
            var licenceChanged = new TaskCompletionSource();
            // PublisherThread runs the handler on the publishing thread, so no dispatcher is
            // needed; keeping the reference alive stops the lambda being collected. TrySetResult
            // tolerates the event being published more than once.
            events.GetEvent<LicenseChangedEvent>().Subscribe(() => licenceChanged.TrySetResult(), ThreadOption.PublisherThread, true);
            await using var manager = new TimerClientManager(events, new ClientSettings { Server = "auto" });
            var container = new UnityContainerExtension();
            // ILogger<> is mapped as an open generic to Logger<>, which takes the registered
            // ILoggerFactory, so LicensingService's typed logger can be built.
            container.RegisterInstance<IEventAggregator>(events)
                .RegisterInstance<ITimerClientManager>(manager)
                .RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance)
                .Register(typeof(ILogger<>), typeof(Logger<>))
                .RegisterSingleton<ILicensingService, LicensingService>()
                .Add10DukeService();
            var licensing = container.Resolve<ILicensingService>();

            // Until a timer has answered the search there is no connection, and no licence.
            Assert.Null(await licensing.RefreshLicense());

            // The token source cancels itself after Timeout, so the search for a timer gives up
            // rather than waiting forever.
            Assert.True(await manager.ConnectAsync(new CancellationTokenSource(Timeout).Token));
            var timer = manager.GetCurrentConnection<ISwimmingTimerClient>();
            Assert.True(timer.IsConnected);
            // WaitAsync throws a TimeoutException if no LicenseChangedEvent arrives in time, which
            // fails the test.
            await licenceChanged.Task.WaitAsync(Timeout);
            Assert.Empty((await licensing.GetLicense()).FeatureCollection);
            // The refused look-up writes nothing to the timer.
            var stored = new List<byte>();
            // Only the data part of each element is kept; the bytes of every chunk are joined to
            // get the whole stored file.
            await foreach (var (_, _, data) in timer.GetLicenseFileAsync())
            {
                stored.AddRange(data);
            }

            Assert.Empty(stored);
        }
    }
}
