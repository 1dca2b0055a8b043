/*
 * Turns a JSON configuration text into an EventsConfig. Parse deserializes the text into the
 * private nested source classes (esconfig with base.event and an events array) and builds the base
 * event's fields as the shared base info. It then fills each event entry's missing settings from
 * the base through MergeTo and creates one EventInfo per key of the entry's types map.
 * CreateEventInfo copies params into fields, turning a null value into a "#name" reference that
 * the formatter later resolves from variables, and also takes the percent, URL and user id range.
 * Every parsed result has empty group and subgroup maps.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EventStreaming
{
    public class EventConfigParser
    {
        private EventInfo CreateEventInfo(string eventType, EventBaseSource eventSource)
        {
            var theEventInfo = new EventInfo(eventType, eventSource.eventGroup, eventSource.eventSubGroup);

            if (eventSource.@params != null)
            {
                foreach (var param in eventSource.@params)
                {
                    // A null value becomes '#' plus its own key: "user_id": null gives "#user_id",
                    // so the formatter fills it from the variable of that name.
                    if (param.Value == null)
                    {
                        theEventInfo.Fields[param.Key] = "#" + param.Key;
                    }
                    else
                    {
                        theEventInfo.Fields[param.Key] = param.Value;
                    }
                }
            }

            theEventInfo.Percent = eventSource.GetPercent();
            theEventInfo.Url = eventSource.uri;

            // The range is copied only when the entry has one; without it, sending falls back to
            // percent sampling.
            if (eventSource.range != null)
            {
                theEventInfo.UserIdRange = new EventInfo.Range()
                {
                    min = eventSource.range.min,
                    max = eventSource.range.max
                };
            }
            return theEventInfo;
        }


        public EventsConfig Parse(string config)
        {
            if (config == null)
            {
                throw new ArgumentException();
            }

            // Missing esconfig or a missing events array gives null rather than an exception,
            // while malformed JSON still throws from the deserializer.
            if (!(JsonConvert.DeserializeObject(config, typeof(SchemeJsonSource)) is SchemeJsonSource baseScheme)
                || baseScheme.esconfig == null
                || baseScheme.esconfig.events == null)
            {
                return null;
            }

            var events = baseScheme.esconfig.events;
            EventBaseSource eventBase = null;
            if (baseScheme.esconfig.@base != null)
            {
                eventBase = baseScheme.esconfig.@base.@event;
            }

            EventInfo bi = null;
            if (eventBase != null)
            {
                // The base EventInfo is built before any merging, and only its Fields are kept, as
                // BaseInfo; the base's params therefore reach events through BaseInfo, not through
                // each event's own fields.
                bi = CreateEventInfo(null, eventBase);
            }

            var eventsDic = new Dictionary<string, EventInfo>();
            foreach (var evSource in events)
            {
                // Entries without a types map produce no events.
                if (evSource.types != null)
                {
                    if (eventBase != null)
                    {
                        // MergeTo writes into evSource itself and fills only the settings the
                        // entry left empty or null.
                        eventBase.MergeTo(evSource);
                    }

                    foreach (var eventType in evSource.types)
                    {
                        // An empty value means the key is also the type name: {"click": ""} gives
                        // type "click", while {"buy": "purchase"} stores an EventInfo of type
                        // "purchase" under the key "buy".
                        var evType = (string.IsNullOrEmpty(eventType.Value)) ? eventType.Key : eventType.Value;
                        // Dictionary.Add throws on a key that appears in two entries, so a
                        // duplicate event key fails the whole parse.
                        eventsDic.Add(eventType.Key, CreateEventInfo(evType, evSource));
                    }
                }
            }
            return new EventsConfig(bi != null ? bi.Fields : null,
                eventsDic,
                new Dictionary<string, Group>(),
                new Dictionary<string, Group>());
        }

        private const string EventGroup = "eventGroup";
        private const string EventSubGroup = "eventSubGroup";

        private class EventBaseSource
        {
            public string eventGroup;
            public int? percent;
            public string eventSubGroup;
            public string uri;
            public Dictionary<string, string> @params;
            public EventInfo.Range range;

            /// <summary>
            /// Values the entry set itself always win; only null or empty settings on another are
            /// taken from this base.
            /// </summary>
            public void MergeTo(EventBaseSource another)
            {
                if (string.IsNullOrEmpty(another.eventGroup))
                {
                    another.eventGroup = eventGroup;
                }

                if (!another.percent.HasValue)
                {
                    another.percent = percent;
                }

                if (string.IsNullOrEmpty(another.eventSubGroup))
                {
                    another.eventSubGroup = eventSubGroup;
                }

                if (string.IsNullOrEmpty(another.uri))
                {
                    another.uri = uri;
                }

                if (another.range == null)
                {
                    another.range = range;
                }
            }

            /// <summary>
            /// An unset percent falls back to 20.
            /// </summary>
            public int GetPercent()
            {
                if (!percent.HasValue)
                {
                    return 20;
                }
                return percent.Value;
            }
        }

        private class EventSource : EventBaseSource
        {
            public Dictionary<string, string> types;
        }

        private class BaseSource
        {
            public EventBaseSource @event;
        }

        private class ESConfigSource
        {
            public BaseSource @base;
            public EventSource[] events;
        }

        private class SchemeJsonSource
        {
            public ESConfigSource esconfig;
        }
    }
}
