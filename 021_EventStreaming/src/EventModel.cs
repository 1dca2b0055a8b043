/*
 * Holds one formatted event as a flat string-to-string map, ready to send.
 */
using System.Collections.Generic;

namespace EventStreaming
{
    public class EventModel
    {
        public readonly Dictionary<string, string> Data;

        public EventModel(Dictionary<string, string> data)
        {
            Data = data;
        }
    }
}
