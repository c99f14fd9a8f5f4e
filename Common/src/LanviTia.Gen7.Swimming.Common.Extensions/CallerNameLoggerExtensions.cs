using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>
    /// Logging with the calling member's name: "{0}" in the message is replaced by the caller's
    /// name (or by the name passed explicitly), e.g. LogErrorWithCallerName(ex, "{0}|") in Save logs
    /// "Save|" with the exception.
    /// </summary>
    public static class CallerNameLoggerExtensions
    {
        public static void LogErrorWithCallerName(this ILogger logger, Exception exception, string message = "{0}",
                                                  [CallerMemberName] string memberName = "")
        {
            logger.Log(LogLevel.Error, exception, "{Message}", WithCallerName(message, memberName));
        }

        public static void LogDebugWithCallerName(this ILogger logger, string message,
                                                  [CallerMemberName] string memberName = "")
        {
            logger.Log(LogLevel.Debug, "{Message}", WithCallerName(message, memberName));
        }

        public static void LogTraceWithCallerName(this ILogger logger, string message,
                                                  [CallerMemberName] string memberName = "")
        {
            logger.Log(LogLevel.Trace, "{Message}", WithCallerName(message, memberName));
        }

        // A plain replacement rather than string.Format, so other braces in the text stay as they are.
        private static string WithCallerName(string message, string memberName) =>
            (message ?? "{0}").Replace("{0}", memberName);
    }
}
