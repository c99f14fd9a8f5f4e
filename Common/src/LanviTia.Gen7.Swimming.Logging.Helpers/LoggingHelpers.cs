namespace LanviTia.Gen7.Swimming.Logging.Helpers
{
    public static class LoggingHelpers
    {
        /// <summary>The server's log folder, beside the program.</summary>
        public static string LogDirectory => Path.Combine(AppContext.BaseDirectory, "Logs");

        /// <summary>The folder that kernel-log (dmesg) exports go to.</summary>
        public static string DmesgDirectory => Path.Combine(LogDirectory, "dmesg");
    }
}
