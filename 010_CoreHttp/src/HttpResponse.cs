using System;
using System.Net;
using System.Runtime.ExceptionServices;

namespace Core.Http
{
    /// <summary>
    /// What HttpService got for a request: the read body, or the exception that stopped it, with
    /// the time taken and, when a response arrived, its status and headers.
    /// </summary>
    public class HttpResponse<T>
    {
        public HttpResponse(HttpRequest request)
        {
            Request = request;
        }

        public HttpResponse(HttpRequest request, Exception exception, long elapsedMilliseconds,
            HttpStatusCode? statusCode = null, HttpResponseHeaders headers = null)
            : this(request)
        {
            Exception = exception;
            ElapsedMilliseconds = elapsedMilliseconds;
            StatusCode = statusCode;
            Headers = headers;
        }

        public HttpResponse(HttpRequest request, T result, long elapsedMilliseconds, HttpStatusCode statusCode,
            HttpResponseHeaders headers)
            : this(request, null, elapsedMilliseconds, statusCode, headers)
        {
            Result = result;
        }

        public HttpRequest Request { get; }
        public T Result { get; }
        public Exception Exception { get; }
        public long ElapsedMilliseconds { get; }
        public HttpStatusCode? StatusCode { get; }
        public HttpResponseHeaders Headers { get; }

        /// <summary>
        /// The body, or the exception that stopped the request, rethrown.
        /// </summary>
        public T GetResult()
        {
            if (Exception != null)
            {
                ExceptionDispatchInfo.Capture(Exception).Throw();
            }

            return Result;
        }
    }
}
