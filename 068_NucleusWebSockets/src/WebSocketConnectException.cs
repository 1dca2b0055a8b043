/*
 * Defines exceptions for failed WebSocket connection attempts, with two concrete subclasses that
 * separate a timeout from unavailability under one base type.
 */
using System;

namespace Nucleus.WebSockets
{
    /// <summary>
    /// Being abstract with protected constructors, it is only ever thrown as a subclass, and
    /// catching it also catches every subclass.
    /// </summary>
    public abstract class WebSocketConnectException : Exception
    {
        protected WebSocketConnectException(string message) : base(message) { }
        protected WebSocketConnectException(string message, Exception inner) : base(message, inner) { }
    }

    public class WebSocketConnectTimeoutException : WebSocketConnectException
    {
        public WebSocketConnectTimeoutException(string message) : base(message) { }
        public WebSocketConnectTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    public class WebSocketNotAvailableException : WebSocketConnectException
    {
        public WebSocketNotAvailableException(string message) : base(message) { }
        public WebSocketNotAvailableException(string message, Exception inner) : base(message, inner) { }
    }
}
