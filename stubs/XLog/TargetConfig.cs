// Stands in for the XLog logging library: a target with the range of levels it receives.
namespace XLog
{
    public sealed class TargetConfig
    {
        public TargetConfig(LogLevel minLevel, LogLevel maxLevel, Target target)
        {
            MinLevel = minLevel;
            MaxLevel = maxLevel;
            Target = target;
        }

        public TargetConfig(LogLevel minLevel, Target target) : this(minLevel, LogLevel.Fatal, target)
        {
        }

        public LogLevel MinLevel { get; }
        public LogLevel MaxLevel { get; }
        public Target Target { get; }

        public bool Accepts(LogLevel level) => level >= MinLevel && level <= MaxLevel;
    }
}
