using LanviTia.Gen7.Swimming.TimingServer;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;

// Every server started here writes into the same log folder as the kernel-log test: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>
    /// Gen7Server started in the test through Program.CreateApp on 127.0.0.1 (a free port), and timer connections
    /// to it made by the client's own connection manager from client settings that point at it.
    /// </summary>
    public sealed class TimingServer : IAsyncDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        private readonly List<TimerClientManager> _managers = new();

        private TimingServer(WebApplication app)
        {
            App = app;
            Address = new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First());
        }

        public WebApplication App { get; }

        /// <summary>The address the server listens on (http://127.0.0.1:port).</summary>
        public Uri Address { get; }

        /// <param name="environment">The server's environment, e.g. "Demo" for the demo meet.</param>
        public static async Task<TimingServer> StartAsync(string environment = null)
        {
            var args = new List<string> { "--urls", "http://127.0.0.1:0" };
            if (environment != null)
            {
                args.AddRange(new[] { "--environment", environment });
            }

            var app = Program.CreateApp(args.ToArray());
            await app.StartAsync();
            return new TimingServer(app);
        }

        /// <summary>Client settings whose timer address is this server ("127.0.0.1:port", as a user enters it).</summary>
        public ClientSettings ClientSettings() => new() { Server = $"{Address.Host}:{Address.Port}" };

        /// <summary>A connection manager (with the HTTP handler factory the client registers) connected to this server.</summary>
        public async Task<TimerClientManager> ConnectAsync(IEventAggregator eventAggregator, IClientSettings settings = null)
        {
            var handlers = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpMessageHandlerFactory>();
            var manager = new TimerClientManager(eventAggregator, settings ?? ClientSettings(), handlers);
            _managers.Add(manager);
            Assert.True(await manager.ConnectAsync(new CancellationTokenSource(Timeout).Token));
            return manager;
        }

        /// <summary>
        /// The client's container as its App fills it for the timer's side (the connection manager, connected to this
        /// server, loggers, the race controller), to resolve the client's services and view models from.
        /// </summary>
        public async Task<IContainerExtension> ClientContainerAsync(IEventAggregator eventAggregator)
        {
            var container = new UnityContainerExtension();
            container.RegisterInstance(eventAggregator)
                .RegisterInstance<ITimerClientManager>(await ConnectAsync(eventAggregator))
                .RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance)
                .Register(typeof(ILogger<>), typeof(Logger<>))
                .RegisterSingleton<ClientRaceController>()
                .Register<ClientLaneController>();
            return container;
        }

        /// <summary>Waits until the condition holds, e.g. until the timer has what a client sent it (fails after 15 s).</summary>
        public static async Task UntilAsync(Func<Task<bool>> condition)
        {
            var end = DateTime.UtcNow + Timeout;
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for the timer.");
                await Task.Delay(50);
            }
        }

        public async ValueTask DisposeAsync()
        {
            foreach (var manager in _managers)
            {
                await manager.DisposeAsync();
            }

            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
