/*
 * Turns a freeze model into an event-stream event, under the event type of the method the caller
 * picks. The nested AnrEvent copies the common fields from any AnrModel. It adds the lifecycle
 * fields only when the model is an AndroidAnrModel; otherwise those fields keep their defaults
 * (zero, null and false).
 */
using System;
using System.Linq;
using EventStreaming;
using Slots.Common.Analytics.EventStreaming;
using ZALVETIA.Common.Analytics.ANRs;

namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// Writes the stored freezes to the event stream: a freeze while the app was in front as an
    /// ANR, one while it was stopped as a main-thread freeze during pause.
    /// </summary>
    internal class EventStreamAnrReporter
    {
        private readonly IEventStream _eventStream;
        private readonly string _deviceName;

        public EventStreamAnrReporter(IEventStream eventStream, string deviceName)
        {
            _eventStream = eventStream;
            _deviceName = deviceName;
        }

        public void ReportAnr(AnrModel anr)
        {
            _eventStream.Write(new AnrEvent("monitoring_anr", anr, _deviceName));
        }

        public void ReportMainThreadFreezeDuringPause(AnrModel anr)
        {
            _eventStream.Write(new AnrEvent("monitoring_main_thread_freeze_during_pause", anr, _deviceName));
        }

        /// <summary>
        /// All fields are readonly and set once in the constructor, so an event is fixed from the
        /// moment it is written.
        /// </summary>
        private sealed class AnrEvent : ESEventBase
        {
            public readonly string anr_id;
            public readonly int ordinal_number;
            public readonly string device;
            public readonly DateTime occured_time;
            public readonly double not_responding_ms;
            public readonly double after_start_ms;
            public readonly string activity_state;
            public readonly string activity_events;
            public readonly bool lobby_v2;
            public readonly string client_log;

            public AnrEvent(string eventType, AnrModel anr, string deviceName)
                : base(eventType)
            {
                anr_id = anr.GetId();
                ordinal_number = anr.OrdinalNumber;
                device = deviceName;
                occured_time = anr.OccuredTime;
                // The difference between when the freeze was seen and when the thread last
                // answered. For example, seen at 12:00:07 with a last answer at 12:00:00 gives
                // 7000.
                not_responding_ms = (anr.OccuredTime - anr.LastResponseTime).TotalMilliseconds;
                client_log = anr.ClientLog;
                if (anr is AndroidAnrModel androidAnr)
                {
                    after_start_ms = androidAnr.OccuredAfterTime.TotalMilliseconds;
                    activity_state = androidAnr.ActivityStateWhenAnrDetected.ToString();
                    // The states are joined by commas, for example "OnPause,OnStop". A null list
                    // gives an empty string rather than null.
                    activity_events = string.Join(",", androidAnr.ActivityEventsSinceLastResponse?.Select(e => e.State.ToString()) ?? Enumerable.Empty<string>());
                    lobby_v2 = androidAnr.LobbyV2Enabled;
                }
            }
        }
    }
}
