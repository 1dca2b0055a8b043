/*
 * Adds one shorthand per log level to ILogger. Each passes its message and optional exception
 * straight to Log with a fixed LogLevel, so callers need not name the level.
 */
namespace WebSockets {
    public static class LoggerExtensions {
        /// <summary>
        /// The exception defaults to null, so any level can be logged with a message alone.
        /// </summary>
        public static void Trace(this ILogger logger, string message, System.Exception ex = null) {
            logger.Log(LogLevel.Trace, message, ex);
        }

        public static void Debug(this ILogger logger, string message, System.Exception ex = null) {
            logger.Log(LogLevel.Debug, message, ex);
        }

        public static void Info(this ILogger logger, string message, System.Exception ex = null) {
            logger.Log(LogLevel.Info, message, ex);
        }

        public static void Warn(this ILogger logger, string message, System.Exception ex = null) {
            logger.Log(LogLevel.Warn, message, ex);
        }

        public static void Error(this ILogger logger, string message, System.Exception ex = null) {
            logger.Log(LogLevel.Error, message, ex);
        }

        public static void Fatal(this ILogger logger, string message, System.Exception ex = null) {
            logger.Log(LogLevel.Fatal, message, ex);
        }
    }
}
