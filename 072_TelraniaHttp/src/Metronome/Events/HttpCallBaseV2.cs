/*
 * Base for the V2 HTTP timing events, which expose their data under snake_case property names.
 * Subclasses supply the event_type string, while the SDK name and version are fixed. The URL, UTC
 * start time and latency are set once by the constructor, and the PascalCase SDK properties just
 * forward to the snake_case ones.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Melretix.Metronome.Abstractions;

namespace Telrania.Http.Metronome.Events
{
    public abstract class HttpCallBaseV2 : IMetronomeEventV2
    {
        /// <summary>
        /// The subclasses shown return "http_call" or "http_call_failed", which lets consumers tell
        /// the two V2 events apart.
        /// </summary>
        public abstract string event_type { get; }

        public string sdk_name => "Telrania.Http";

        public string sdk_version => "2.1.0";

        /// <summary>
        /// This property is obsolete. Use sdk_name property instead.
        /// </summary>
        [Obsolete("This property is obsolete. Use sdk_name instead.")]
        public string SdkName => sdk_name;

        /// <summary>
        /// This property is obsolete. Use sdk_version property instead.
        /// </summary>
        [Obsolete("This property is obsolete. Use sdk_version instead.")]
        public string SdkVersion => sdk_version;

        public string url { get; }

        public DateTime start_time_utc { get; }

        public long latency_ms { get; }

        protected HttpCallBaseV2(string url, DateTime startTimeUtc, long latencyMs)
        {
            this.url = url;
            start_time_utc = startTimeUtc;
            latency_ms = latencyMs;
        }

    }
}
