// Stands in for the XLog logging library: builds entries and hands those whose level some target takes to the targets.
using System;

namespace XLog
{
    public sealed class Logger
    {
        private readonly LogConfig _config;

        internal Logger(string tag, LogConfig config)
        {
            Tag = tag;
            _config = config;
        }

        public string Tag { get; }

        public void Trace(string message, Exception ex = null) => Log(LogLevel.Trace, 0L, message, ex);

        public void Debug(string message, Exception ex = null) => Log(LogLevel.Debug, 0L, message, ex);

        public void Info(string message, Exception ex = null) => Log(LogLevel.Info, 0L, message, ex);

        public void Warn(string message, Exception ex = null) => Log(LogLevel.Warn, 0L, message, ex);

        public void Error(string message, Exception ex = null) => Log(LogLevel.Error, 0L, message, ex);

        public void Error(Exception ex) => Log(LogLevel.Error, 0L, ex.Message, ex);

        public void Fatal(string message, Exception ex = null) => Log(LogLevel.Fatal, 0L, message, ex);

        public void Log(LogLevel level, string message, Exception ex = null) => Log(level, 0L, message, ex);

        public void Log(LogLevel level, long category, string message, Exception ex)
        {
            if (!_config.IsEnabled(level))
            {
                return;
            }

            _config.Write(new Entry(level, Tag, category, message, ex));
        }
    }
}
