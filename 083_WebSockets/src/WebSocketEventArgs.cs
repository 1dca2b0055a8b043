/*
 * Event argument types for a connected client, a received message, an exception thrown by a
 * handler and a closed connection; each carries the message client it concerns.
 */
using System;

namespace WebSockets
{
    public sealed class WebSocketClientConnectedEventArgs : EventArgs
    {
        public WebSocketClientConnectedEventArgs(IWebSocketMessageClient client, Uri uri)
        {
            Client = client;
            Uri = uri;
        }

        public IWebSocketMessageClient Client { get; }
        public Uri Uri { get; }
    }

    public sealed class WebSocketMessageReceivedEventArgs : EventArgs
    {
        public WebSocketMessageReceivedEventArgs(IWebSocketMessageClient client, WebSocketMessage message)
        {
            Client = client;
            Message = message;
        }

        public IWebSocketMessageClient Client { get; }
        public WebSocketMessage Message { get; }
    }

    /// <summary>
    /// Set Handled to keep the incoming loop running after a handler threw.
    /// </summary>
    public sealed class WebSocketUnhandledExceptionEventArgs : EventArgs
    {
        public WebSocketUnhandledExceptionEventArgs(IWebSocketMessageClient client, Exception exception)
        {
            Client = client;
            Exception = exception;
        }

        public IWebSocketMessageClient Client { get; }
        public Exception Exception { get; }
        /// <summary>
        /// False until a handler sets it.
        /// </summary>
        public bool Handled { get; set; }
    }

    public enum WebSocketConnectionClosedReason
    {
        ClosedByClient,
        /// <summary>
        /// Differs from ClosedByClient in carrying the close message that was sent.
        /// </summary>
        ClientSentClosingHandshake,
        ServerSentClosingHandshake,
        ConnectionFailed
    }

    /// <summary>
    /// Why the connection ended: a local close, a closing handshake started by either side (with
    /// the peer's close message) or a failure (with its exception).
    /// </summary>
    public sealed class WebSocketConnectionClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Private so the factory methods below are the only way in, keeping each reason paired
        /// with the fields it uses: CloseMessage only for the two handshake reasons, Exception only
        /// for ConnectionFailed.
        /// </summary>
        private WebSocketConnectionClosedEventArgs(IWebSocketMessageClient client, WebSocketConnectionClosedReason reason,
            WebSocketMessage closeMessage, WebSocketException exception)
        {
            Client = client;
            Reason = reason;
            CloseMessage = closeMessage;
            Exception = exception;
        }

        public IWebSocketMessageClient Client { get; }
        public WebSocketConnectionClosedReason Reason { get; }
        public WebSocketMessage CloseMessage { get; }
        /// <summary>
        /// Typed as WebSocketException, so other failures must be wrapped before they can be
        /// reported here.
        /// </summary>
        public WebSocketException Exception { get; }

        public static WebSocketConnectionClosedEventArgs ConnectionClosedByClient(IWebSocketMessageClient client) =>
            new WebSocketConnectionClosedEventArgs(client, WebSocketConnectionClosedReason.ClosedByClient, null, null);

        public static WebSocketConnectionClosedEventArgs ClientSentClosingHandshake(IWebSocketMessageClient client, WebSocketMessage closeMessage) =>
            new WebSocketConnectionClosedEventArgs(client, WebSocketConnectionClosedReason.ClientSentClosingHandshake, closeMessage, null);

        public static WebSocketConnectionClosedEventArgs ServerSentClosingHandshake(IWebSocketMessageClient client, WebSocketMessage closeMessage) =>
            new WebSocketConnectionClosedEventArgs(client, WebSocketConnectionClosedReason.ServerSentClosingHandshake, closeMessage, null);

        public static WebSocketConnectionClosedEventArgs ConnectionFailed(IWebSocketMessageClient client, WebSocketException exception) =>
            new WebSocketConnectionClosedEventArgs(client, WebSocketConnectionClosedReason.ConnectionFailed, null, exception);

        public override string ToString()
        {
            // Null fields print empty, so a local close reads "[ConnectionClosed: ClosedByClient,
            // Message: , Exception: ]".
            return $"[ConnectionClosed: {Reason}, Message: {CloseMessage}, Exception: {Exception?.Message}]";
        }
    }
}
