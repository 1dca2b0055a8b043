/*
 * Base for every event: it carries the type name, which is sent as a field, and an optional
 * per-event percent that JSON output leaves out.
 */
using Newtonsoft.Json;

namespace EventStreaming
{
    public abstract class ESEventBase
    {
        [JsonIgnore]
        public int? Percent;
        public readonly string event_type;

        protected ESEventBase(string eventType)
        {
            event_type = eventType;
        }
    }
}
