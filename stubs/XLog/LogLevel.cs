// Stands in for the XLog logging library: the log levels, lowest first.
namespace XLog
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
