using System;

namespace WebSockets
{
    /// <summary>
    /// The peer or the caller broke RFC 6455.
    /// </summary>
    public class WebSocketProtocolException : WebSocketException
    {
        public WebSocketProtocolException(string message) : base(message)
        {
        }
    }

    public class WebSocketMessageTooLongException : WebSocketProtocolException
    {
        public WebSocketMessageTooLongException(string message) : base(message)
        {
        }
    }

    public class WebSocketDataNotConsistentException : WebSocketException
    {
        public WebSocketDataNotConsistentException(string message) : base(message)
        {
        }
    }

    public class WebSocketTimeoutException : WebSocketException
    {
        public WebSocketTimeoutException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The TCP connection under the web socket failed; the socket exception is the inner exception.
    /// </summary>
    public class WebSocketUnderlyingConnectionException : WebSocketException
    {
        public WebSocketUnderlyingConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
