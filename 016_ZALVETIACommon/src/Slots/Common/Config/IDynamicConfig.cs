using System;

namespace Slots.Common.Config
{
    /// <summary>
    /// The configuration the servers hand the program at its start, read by name ("section:key").
    /// </summary>
    public interface IDynamicConfig
    {
        string StageName { get; }

        T GetValue<T>(string name);

        T GetValueSafe<T>(string name);

        TimeSpan? TryGetTimeSpan(string name, string format);
    }
}
