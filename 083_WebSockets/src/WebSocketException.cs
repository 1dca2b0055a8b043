/*
 * Exception thrown for WebSocket failures. It carries a Severity that only this assembly can set,
 * which ClientWebSocket uses to tell callers whether just the operation or the whole connection
 * has to be given up.
 */
using System;

namespace WebSockets
{
    public class WebSocketException : Exception
    {
        private WebSocketExceptionSeverity _severity;

        public WebSocketException(string message) : base(message)
        {
        }

        public WebSocketException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public WebSocketExceptionSeverity Severity
        {
            get { return _severity; }
            internal set { _severity = value; }
        }
    }
}
