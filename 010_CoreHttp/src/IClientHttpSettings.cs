/*
 * Describes client settings: core HttpSettings, minimal response times, and network check
 * interval.
 */
namespace Core.Http
{
    public interface IClientHttpSettings
    {
        HttpSettings CoreHttpSettings { get; }
        int[] MinimalResponseTimesInMs { get; }
        int NetworkCheckIntervalMs { get; }
    }
}
