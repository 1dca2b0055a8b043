using System;

namespace WebSockets
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Critical,
        Fatal
    }

    /// <summary>
    /// The library's log sink; the host sets LogManager.LoggerFactoryFunc to route it.
    /// </summary>
    public interface ILogger
    {
        string Tag { get; }
        void Log(LogLevel logLevel, string message, Exception ex);
    }

    /// <summary>
    /// The logger used until the host installs its own: it drops every entry.
    /// </summary>
    public sealed class LoggerStub : ILogger
    {
        public string Tag { get; set; }

        public void Log(LogLevel logLevel, string message, Exception ex)
        {
        }
    }
}
