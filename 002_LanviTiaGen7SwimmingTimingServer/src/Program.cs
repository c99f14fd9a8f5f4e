/*
 * Builds and runs the timing server, an ASP.NET Core web host that serves the timer's SignalR hub.
 * CreateApp configures the listen address, the hosted services, SignalR and the timer services
 * from configuration and the hosting environment, then maps the hub on the built application. It
 * returns the application without starting it; Main only runs what CreateApp returns.
 */
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.TimerStandIn;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.TimingServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateApp(args).Run();
        }

        public static WebApplication CreateApp(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // The loopback default on port 5000 applies only when no urls setting came from
            // configuration, environment or command line; an explicit setting always wins.
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5000");
            builder.Services.AddHostedService<DmesgLoggingService>();
            // Meets and results can be larger than SignalR's default message limit.
            builder.Services.AddSignalR(options => options.MaximumReceiveMessageSize = null);
            // The timer's hardware: Timer:BackplaneType (a BackplaneType name), else Parallel in demo mode and BlueSquare otherwise.
            var demo = builder.Environment.IsEnvironment("Demo");
            // Demo mode is simply the hosting environment named Demo; the serial configuration
            // file setting is passed as read, so it is null when absent.
            builder.Services.AddGen7TimerStandIn(demo,
                builder.Configuration.GetValue("Timer:BackplaneType", demo ? BackplaneType.Parallel : BackplaneType.BlueSquare),
                builder.Configuration["Timer:SerialConfigFile"]);
            builder.Services.AddHostedService<TimerDiscoveryResponder>();
            var app = builder.Build();
            // Routes are mapped on the built application, after every service above has been
            // registered.
            app.MapHub<TimerHub>(HubTimerClient.HubPath);
            return app;
        }
    }
}
