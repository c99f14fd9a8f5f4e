/*
 * Checks that the timing server exports the kernel log to a dmesg_*.txt file when it starts and
 * again when it stops. Port 0 lets the system pick a free port.
 */
using LanviTia.Gen7.Swimming.Logging.Helpers;
using LanviTia.Gen7.Swimming.TimingServer;

namespace LanviTia.Gen7.Swimming.Tests
{
    public class DmesgLoggingServiceTests
    {
        [Fact]
        public async Task ServerStartAndStopExportTheKernelLog()
        {
            // Starts from an empty export directory, so any file found below comes from this run.
            if (Directory.Exists(LoggingHelpers.DmesgDirectory))
                Directory.Delete(LoggingHelpers.DmesgDirectory, true);
            var app = Program.CreateApp(new[] { "--urls", "http://127.0.0.1:0" });
            await app.StartAsync();

            string file = null;
            // Polls every 100 ms, up to 100 times (about 10 seconds), until a file holds the
            // "Exported:" marker.
            for (int i = 0; i < 100 && file == null; i++)
            {
                await Task.Delay(100);
                file = Directory.Exists(LoggingHelpers.DmesgDirectory)
                    ? Directory.GetFiles(LoggingHelpers.DmesgDirectory, "dmesg_*.txt").FirstOrDefault(f => File.ReadAllText(f).Contains("Exported:"))
                    : null;
            }
            Assert.NotNull(file);
            var kernelLog = await ServerCommon.Helpers.LinuxHelpers.GetDmesgText();
            Assert.StartsWith(kernelLog.Split('\n')[0], File.ReadAllText(file));

            // Emptying the file before stopping shows that the marker read afterwards was written
            // by the stop export, into the same single file.
            File.WriteAllText(file, "");
            await app.StopAsync();
            Assert.Single(Directory.GetFiles(LoggingHelpers.DmesgDirectory, "dmesg_*.txt"));
            Assert.Contains("Exported:", File.ReadAllText(file));
        }
    }
}
