/*
 * Translates the library's own log levels into the XLog package's levels, so messages logged
 * through the common ILogger can be handed on to XLog.
 */
using System;
using XLog;

namespace ClientLibraries.Common.Extensions
{
    public static class LogLevelExtensions
    {
        public static LogLevel ToXLogLevel(this Common.Logger.LogLevel logLevel)
        {
            switch (logLevel)
            {
                case Common.Logger.LogLevel.Info:
                    return LogLevel.Info;
                case Common.Logger.LogLevel.Trace:
                    return LogLevel.Trace;
                case Common.Logger.LogLevel.Debug:
                    return LogLevel.Debug;
                // Warning is declared equal to Warn, so this case also handles Warning.
                case Common.Logger.LogLevel.Warn:
                    return LogLevel.Warn;
                case Common.Logger.LogLevel.Error:
                    return LogLevel.Error;
                case Common.Logger.LogLevel.Fatal:
                    return LogLevel.Fatal;
                // Only integers cast to the enum outside its six defined values reach here.
                default:
                    throw new InvalidOperationException($"Unsupported LogLevel: {logLevel}");
            }
        }
    }
}
