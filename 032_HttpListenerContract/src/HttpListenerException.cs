/*
 * An exception that carries a message and keeps the underlying failure as its inner cause.
 */
using System;

namespace HttpListener.Contract
{
    public class HttpListenerException : Exception
    {
        public HttpListenerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
