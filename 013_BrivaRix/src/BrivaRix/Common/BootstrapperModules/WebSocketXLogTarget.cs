using System;
using System.Collections.Generic;
using WebSockets;
using XLog;
using LogLevel = WebSockets.LogLevel;

namespace BrivaRix.Common.BootstrapperModules
{
    /// <summary>
    /// WebSocket logger.
    /// </summary>
    public sealed class WebSocketXLogTarget : ILogger
    {
        /// <summary>
        /// The default log level.
        /// Used if the <see cref="LevelMappings"></see> does not has specific log level for WebSocket client log level.
        /// </summary>
        private const XLog.LogLevel DefaultLogLevel = XLog.LogLevel.Trace;

        /// <summary>
        /// Log level mappings
        /// </summary>
        private static readonly Dictionary<LogLevel, XLog.LogLevel> LevelMappings = new Dictionary<LogLevel, XLog.LogLevel>
        {
            { LogLevel.Trace, XLog.LogLevel.Trace },
            { LogLevel.Critical, XLog.LogLevel.Error },
            { LogLevel.Fatal, XLog.LogLevel.Fatal },
            { LogLevel.Warn, XLog.LogLevel.Warn },
            { LogLevel.Error, XLog.LogLevel.Error },
            { LogLevel.Debug, XLog.LogLevel.Debug }
        };

        /// <summary>
        /// The logger instance.
        /// </summary>
        private readonly Logger _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketXLogTarget"/> class.
        /// </summary>
        /// <param name="tag">The logger tag.</param>
        public WebSocketXLogTarget(string tag)
        {
            _log = XLog.LogManager.Default.GetLogger(tag);
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        public string Tag => _log.Tag;

        /// <summary>
        /// Logs the specified level.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception.</param>
        public void Log(LogLevel logLevel, string message, Exception ex)
        {
            _log.Log(MapLevel(logLevel), 2L, message, ex);
        }

        /// <summary>
        /// Maps the web socket log level to <see cref="LogLevel"/>.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <returns>Mapped log level.</returns>
        private static XLog.LogLevel MapLevel(LogLevel level)
        {
            if (!LevelMappings.TryGetValue(level, out var logLevel))
            {
                return DefaultLogLevel;
            }

            return logLevel;
        }
    }
}
