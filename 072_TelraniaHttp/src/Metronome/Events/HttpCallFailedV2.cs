/*
 * V2 event for a call that threw, tagged "http_call_failed" and carrying the exception alongside
 * the base timing data.
 */
using System;

namespace Telrania.Http.Metronome.Events
{
    public class HttpCallFailedV2 : HttpCallBaseV2
    {
        public override string event_type => "http_call_failed";

        public Exception exception { get; }

        public HttpCallFailedV2(string url, DateTime startTimeUtc, long latencyMs, Exception exception)
            : base(url, startTimeUtc, latencyMs)
        {
            this.exception = exception;
        }
    }
}
