using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    /// <summary>
    /// The game's analytics events.
    /// </summary>
    public static class EsEvents
    {
        /// <summary>
        /// A video could not be played.
        /// </summary>
        public static ESEventBase VideoFail(string url, string description)
        {
            return new VideoFailEvent(url, description);
        }

        private sealed class VideoFailEvent : ESEventBase
        {
            public readonly string url;
            public readonly string description;

            public VideoFailEvent(string url, string description)
                : base("video_fail")
            {
                this.url = url;
                this.description = description;
            }
        }

        /// <summary>
        /// A strict-mode violation that the platform reported: of the process ("vm") or of a thread.
        /// </summary>
        public static ESEventBase MonitoringStrictMode(string type, string violationClass, string violation, string stackTrace)
        {
            return new MonitoringStrictModeEvent(type, violationClass, violation, stackTrace);
        }

        private sealed class MonitoringStrictModeEvent : ESEventBase
        {
            public readonly string type;
            public readonly string violation_class;
            public readonly string violation;
            public readonly string stack_trace;

            public MonitoringStrictModeEvent(string type, string violationClass, string violation, string stackTrace)
                : base("monitoring_strict_mode")
            {
                this.type = type;
                violation_class = violationClass;
                this.violation = violation;
                stack_trace = stackTrace;
            }
        }
    }
}
