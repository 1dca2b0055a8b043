// Stands in for the XLog logging library: the configured targets, read and changed under one lock.
using System;
using System.Collections.Generic;

namespace XLog
{
    public sealed class LogConfig
    {
        private readonly List<TargetConfig> _targetConfigs = new List<TargetConfig>();

        /// <summary>Runs the action on the list of target configs; it may read, add or remove them.</summary>
        public void Configure(Action<List<TargetConfig>> configure)
        {
            lock (_targetConfigs)
            {
                configure(_targetConfigs);
            }
        }

        internal void Write(Entry entry)
        {
            lock (_targetConfigs)
            {
                foreach (var config in _targetConfigs)
                {
                    if (config.Accepts(entry.Level))
                    {
                        config.Target.Write(entry);
                    }
                }
            }
        }

        internal bool IsEnabled(LogLevel level)
        {
            lock (_targetConfigs)
            {
                foreach (var config in _targetConfigs)
                {
                    if (config.Accepts(level))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal void Flush()
        {
            lock (_targetConfigs)
            {
                foreach (var config in _targetConfigs)
                {
                    config.Target.Flush();
                }
            }
        }
    }
}
