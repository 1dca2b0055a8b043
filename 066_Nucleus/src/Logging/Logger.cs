using System;
using System.Diagnostics;

namespace Nucleus.Logging
{
    /// <summary>
    /// Names the client or component a log line belongs to.
    /// </summary>
    public sealed class LogContext
    {
        public LogContext(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public static class LogManager
    {
        /// <summary>
        /// Where log lines go; by default the trace listeners of the process.
        /// </summary>
        public static Action<LogLevel, string> Sink { get; set; } = (level, line) => Trace.WriteLine(line);

        public static Logger GetLogger(string tag)
        {
            return new Logger(tag);
        }
    }

    public sealed class Logger
    {
        public Logger(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }

        public void Debug(LogContext context, string message, Exception ex = null) => Write(LogLevel.Debug, context, message, ex);
        public void Info(LogContext context, string message, Exception ex = null) => Write(LogLevel.Info, context, message, ex);
        public void Warn(LogContext context, string message, Exception ex = null) => Write(LogLevel.Warn, context, message, ex);
        public void Error(LogContext context, string message, Exception ex = null) => Write(LogLevel.Error, context, message, ex);

        private void Write(LogLevel level, LogContext context, string message, Exception ex)
        {
            LogManager.Sink?.Invoke(level, $"{level} [{context}] {Tag}: {message}" + (ex != null ? Environment.NewLine + ex : string.Empty));
        }
    }
}
