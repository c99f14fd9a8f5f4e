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
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5000");
            builder.Services.AddHostedService<DmesgLoggingService>();
            // Meets and results can be larger than SignalR's default message limit.
            builder.Services.AddSignalR(options => options.MaximumReceiveMessageSize = null);
            builder.Services.AddGen7TimerStandIn(builder.Environment.IsEnvironment("Demo"));
            builder.Services.AddHostedService<TimerDiscoveryResponder>();
            var app = builder.Build();
            app.MapHub<TimerHub>(HubTimerClient.HubPath);
            return app;
        }
    }
}
