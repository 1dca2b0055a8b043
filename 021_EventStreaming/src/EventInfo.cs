/*
 * Describes how one configured event type is sent: its type name, group and subgroup, sampling
 * percent, target URL, extra fields and an optional user id range. Equality and hashing use only
 * EventType. The extension methods combine the event's own settings with the config's group
 * entries and base info: GetPercent scales the percent by the matching entries, and the two field
 * enumerators yield the same fields in opposite orders of precedence.
 */
using System;
using System.Collections.Generic;

namespace EventStreaming
{
    public class EventInfo
    {
        /// <summary>
        /// Sampling percent, compared against Seed % 100; EventsConfig.Get can overwrite it with an
        /// event's own Percent.
        /// </summary>
        public int Percent;
        public readonly string EventType;
        public readonly string Group;
        public readonly string SubGroup;
        public string Url;
        /// <summary>
        /// A value starting with '#' is resolved by the formatter as a variable name.
        /// </summary>
        public IDictionary<string, string> Fields = new Dictionary<string, string>();
        /// <summary>
        /// Null means percent sampling decides; otherwise only the user id check decides.
        /// </summary>
        public Range UserIdRange;

        public EventInfo(string eventType, string group, string subGroup)
        {
            EventType = eventType;
            Group = group;
            SubGroup = subGroup;
        }

        /// <summary>
        /// Two instances with the same type are equal, whatever their other fields hold.
        /// </summary>
        protected bool Equals(EventInfo other)
        {
            return string.Equals(EventType, other.EventType);
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EventInfo) obj);
        }

        public override int GetHashCode()
        {
            return EventType?.GetHashCode() ?? 0;
        }

        public class Range
        {
            /// <summary>
            /// Inclusive bounds, checked against the user_id value modulo 100.
            /// </summary>
            public int min;
            public int max;
        }
    }

    public static class EventInfoExtensions
    {
        /// <summary>
        /// The percent is multiplied by each matching group's percent and divided by 100. For
        /// example, 20 with a group of 50 gives 10.
        /// </summary>
        public static int GetPercent(this EventInfo @this, EventsConfig cfg)
        {
            var result = @this.Percent;
            Group group;
            if (cfg.SubGroups.TryGetValue(@this.Group, out group))
            {
                // Integer division truncates: 33 with a group percent of 50 gives 1650 / 100 = 16.
                result = result * group.Percent / 100;
            }
            if (cfg.SubGroups.TryGetValue(@this.SubGroup, out group))
            {
                result = result * group.Percent / 100;
            }
            return result;
        }

        /// <summary>
        /// Order runs from most specific to least. The formatter lets later entries overwrite, so
        /// it takes GetAllFieldsInverted.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetAllFields(this EventInfo @this, EventsConfig cfg)
        {
            foreach (var field in @this.Fields)
            {
                yield return field;
            }
            if (cfg.SubGroups.TryGetValue(@this.Group, out var group))
            {
                foreach (var field in group.Fields)
                {
                    yield return field;
                }
            }

            if (cfg.SubGroups.TryGetValue(@this.SubGroup, out var subGroup))
            {
                foreach (var field in subGroup.Fields)
                {
                    yield return field;
                }
            }

            if (cfg.BaseInfo != null)
            {
                foreach (var field in cfg.BaseInfo)
                {
                    yield return field;
                }
            }
        }

        /// <summary>
        /// Yields base info first and the event's own fields last, so a caller that writes them
        /// into one dictionary in order lets the event's fields win on duplicate keys.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetAllFieldsInverted(this EventInfo @this, EventsConfig cfg)
        {
            if (cfg.BaseInfo != null)
            {
                foreach (var field in cfg.BaseInfo)
                {
                    yield return field;
                }
            }

            if (cfg.SubGroups.TryGetValue(@this.SubGroup, out var subGroup))
            {
                foreach (var field in subGroup.Fields)
                {
                    yield return field;
                }
            }

            if (cfg.SubGroups.TryGetValue(@this.Group, out var group))
            {
                foreach (var field in group.Fields)
                {
                    yield return field;
                }
            }

            foreach (var field in @this.Fields)
            {
                yield return field;
            }
        }
    }
}
