/*
 * V2 event for a call that returned a response, tagged "http_call" and carrying the numeric status
 * code.
 */
using System;

namespace Telrania.Http.Metronome.Events
{
    public class HttpCallV2 : HttpCallBaseV2
    {
        public override string event_type => "http_call";

        public int status_code { get; }

        public HttpCallV2(string url, DateTime startTimeUtc, long latencyMs, int statusCode)
            : base(url, startTimeUtc, latencyMs)
        {
            status_code = statusCode;
        }
    }
}
