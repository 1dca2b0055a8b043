/*
 * Exception for a failure while reading a response body that keeps the response, so callers can
 * still inspect its status and headers.
 */
using System;
using Telrania.Http.Response;

namespace Telrania.Http.Exceptions
{
    public class ResponseContentReadException : Exception
    {
        public HttpResponse Response { get; }

        public ResponseContentReadException(HttpResponse response, string message, Exception innerException)
            : base(message, innerException)
        {
            Response = response;
        }
    }
}
