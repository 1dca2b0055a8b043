/*
 * Plain data holder for a base URL, version, base percent, a base dictionary and an array of event
 * dictionaries.
 */
using System.Collections;

namespace EventStreaming.DTO
{
    public class LogConfig<T> where T : IDictionary
    {
        public string base_url;
        public string version;
        public int base_percent;
        public T base_info;
        public T[] events;
    }
}
