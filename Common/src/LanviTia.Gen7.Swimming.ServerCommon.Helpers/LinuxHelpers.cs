/*
 * Runs the dmesg command and returns what it printed.
 */
using System.Diagnostics;

namespace LanviTia.Gen7.Swimming.ServerCommon.Helpers
{
    public static class LinuxHelpers
    {
        /// <summary>Reads the kernel log by running dmesg and returns its text.</summary>
        public static async Task<string> GetDmesgText()
        {
            var startInfo = new ProcessStartInfo("dmesg")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            using var process = Process.Start(startInfo);
            // Both streams are read before waiting for the exit, so a full pipe cannot block the
            // process while only the other stream is drained.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            // On a nonzero exit code the caller gets the error text instead of the log.
            return process.ExitCode == 0 ? await output : await error;
        }
    }
}
