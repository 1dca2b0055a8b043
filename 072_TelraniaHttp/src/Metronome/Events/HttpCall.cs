/*
 * Timing event of the non-V2 kind that adds the HTTP status code to the URL, start time and
 * latency held by its base.
 */
using System;

namespace Telrania.Http.Metronome.Events
{
    [Obsolete("This event is unused and will be removed. Use events from V2 namespace instead.")]
    public class HttpCall : HttpCallBase
    {
        public int StatusCode { get; }

        public HttpCall(string url, DateTime startTimeUtc, long latencyMs, int statusCode)
            : base(url, startTimeUtc, latencyMs)
        {
            StatusCode = statusCode;
        }
    }
}
