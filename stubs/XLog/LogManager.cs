// Stands in for the XLog logging library: hands out loggers bound to the configured targets.
namespace XLog
{
    public sealed class LogManager
    {
        /// <summary>Exists from the start, so static loggers can be created before targets are configured.</summary>
        public static LogManager Default { get; } = new LogManager();

        public LogConfig Config { get; } = new LogConfig();

        /// <summary>A logger for the tag, writing through the given config or, when null, this manager's.</summary>
        public Logger GetLogger(string tag, LogConfig config = null)
        {
            return new Logger(tag, config ?? Config);
        }

        /// <summary>A logger tagged with the type's name.</summary>
        public Logger GetLogger<T>() => GetLogger(typeof(T).Name);

        public void Flush()
        {
            Config.Flush();
        }
    }
}
