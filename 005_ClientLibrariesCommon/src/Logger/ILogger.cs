namespace ClientLibraries.Common.Logger
{
    /// <summary>
    /// Order runs from least to most severe.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Warning = Warn,
        Error,
        Fatal
    }

    /// <summary>
    /// Logging interface.
    /// Inject only if you really want to get logs from this class.
    /// </summary>
    public interface ILogger
    {
        void Log(LogLevel logLevel, string message);
    }
}
