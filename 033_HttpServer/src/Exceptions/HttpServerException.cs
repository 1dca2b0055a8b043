using System;

namespace HttpServer.Exceptions
{
    /// <summary>
    /// Base of the server's own errors: wrong start or stop, and command registration.
    /// </summary>
    public class HttpServerException : Exception
    {
        public HttpServerException(string message) : base(message)
        {
        }
    }
}
