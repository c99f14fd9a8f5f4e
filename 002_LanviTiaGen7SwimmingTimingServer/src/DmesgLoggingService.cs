/*
 * Hosted service that, on non-Windows hosts, writes the text returned by LinuxHelpers.GetDmesgText
 * to a file every five minutes and once more on stop. The file path is chosen once at start and
 * shared by every write, so each export replaces the previous one and the file holds the latest
 * snapshot followed by its export time. On Windows, start and stop return at once, so no timer or
 * file is created.
 */
using LanviTia.Gen7.Swimming.Logging.Helpers;
using LanviTia.Gen7.Swimming.ServerCommon.Helpers;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LanviTia.Gen7.Swimming.TimingServer
{
    public class DmesgLoggingService : IHostedService, IDisposable
    {
        private readonly ILogger<DmesgLoggingService> _logger;
        private string _dmesgFile;
        private Timer _timer;

        public DmesgLoggingService(ILogger<DmesgLoggingService> logger)
        {
            _logger = logger;
        }

        public void Dispose()
        {
            // The timer is null when the service never started, or started on Windows.
            _timer?.Dispose();
        }

        public Task StartAsync(CancellationToken stoppingToken)
        {
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return Task.CompletedTask;

            _logger.LogInformation("DMESG Logging Service starting.");
            // The name has minute resolution and is fixed for the whole run.
            _dmesgFile = Path.Combine(LoggingHelpers.DmesgDirectory, $"dmesg_{DateTime.Now:yyyyMMddHHmm}.txt");
            if (!Directory.Exists(LoggingHelpers.DmesgDirectory)) { Directory.CreateDirectory(LoggingHelpers.DmesgDirectory); }

            // A due time of zero takes the first snapshot at once. A failed export is logged.
            _timer = new Timer(async (state) =>
            {
                try { await LogDmesg(state); }
                catch (Exception e) { _logger.LogError(e, "Could not export dmesg."); }
            }, null, TimeSpan.Zero, TimeSpan.FromMinutes(5));
            return Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {

            if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return;

            _logger.LogInformation("DMESG Logging Service is stopping.");
            // Halts the periodic callbacks before the final export; an exception from that export
            // reaches the host, unlike timer failures.
            _timer?.Change(Timeout.Infinite, 0);
            await LogDmesg(null);
        }

        private async Task LogDmesg(object state)
        {
            _logger.LogDebug("Logging dmesg.");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(await LinuxHelpers.GetDmesgText());
            sb.AppendLine($"Exported: {DateTime.Now:u}");
            // Overwrites rather than appends, so only the newest snapshot is kept.
            await File.WriteAllTextAsync(_dmesgFile, sb.ToString());
        }
    }
}
