// Stands in for the XLog logging library: one log entry as handed to the targets.
using System;

namespace XLog
{
    public sealed class Entry
    {
        public Entry(LogLevel level, string tag, long category, string message, Exception exception)
        {
            TimeStamp = DateTime.Now;
            Level = level;
            Tag = tag;
            Category = category;
            Message = message;
            Exception = exception;
        }

        public DateTime TimeStamp { get; }
        public LogLevel Level { get; }
        public string Tag { get; }
        public long Category { get; }
        public string Message { get; }
        public Exception Exception { get; }
    }
}
