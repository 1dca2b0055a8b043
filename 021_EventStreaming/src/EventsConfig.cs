/*
 * Holds a parsed configuration: base fields, event infos keyed by event type, and group and
 * subgroup entries that each carry fields and a percent. Get finds the info for an event object.
 */
using System.Collections.Generic;

namespace EventStreaming
{
    public class EventsConfig
    {
        public readonly IDictionary<string, string> BaseInfo;
        public readonly IDictionary<string, EventInfo> Events;
        public readonly IDictionary<string, Group> Groups;
        public readonly IDictionary<string, Group> SubGroups;

        public EventsConfig(IDictionary<string, string> baseInfo,
            IDictionary<string, EventInfo> events,
            IDictionary<string, Group> groups,
            IDictionary<string, Group> subGroups)
        {
            BaseInfo = baseInfo;
            Events = events;
            Groups = groups;
            SubGroups = subGroups;
        }

        public EventInfo Get(ESEventBase eb)
        {
            EventInfo e;
            // An unknown type leaves e null, which callers treat as "do not send".
            Events.TryGetValue(eb.event_type, out e);

            if (e != null && eb.Percent.HasValue)
            {
                // Writes the event's Percent into the stored, shared EventInfo, so later lookups
                // of the same type keep that value until another event sets one.
                e.Percent = eb.Percent.Value;
            }
            return e;
        }
    }

    public class Group
    {
        public readonly IDictionary<string, string> Fields;
        public readonly int Percent;

        public Group(IDictionary<string, string> fields, int percent)
        {
            Fields = fields;
            Percent = percent;
        }
    }
}
