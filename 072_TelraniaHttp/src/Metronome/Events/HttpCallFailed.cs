/*
 * Failure counterpart of the non-V2 HttpCall event, keeping the exception that ended the call in
 * place of a status code.
 */
using System;

namespace Telrania.Http.Metronome.Events
{
    [Obsolete("This event is unused and will be removed. Use events from V2 namespace instead.")]
    public class HttpCallFailed : HttpCallBase
    {
        public Exception Exception { get; }

        public HttpCallFailed(string url, DateTime startTimeUtc, long latencyMs, Exception exception)
            : base(url, startTimeUtc, latencyMs)
        {
            Exception = exception;
        }
    }
}
