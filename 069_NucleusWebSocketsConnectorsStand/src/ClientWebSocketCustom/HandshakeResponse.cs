namespace Nucleus.WebSockets.ClientWebSocketCustom
{
    /// <summary>
    /// What the server agreed to in the opening handshake.
    /// </summary>
    public class HandshakeResponse
    {
        public HandshakeResponse(string subprotocol, string extensions)
        {
            Subprotocol = subprotocol;
            Extensions = extensions;
        }

        public string Subprotocol { get; }

        /// <summary>
        /// The Sec-WebSocket-Extensions value the server answered with, or null.
        /// </summary>
        public string Extensions { get; }
    }

    public class WebSocketConnectResult
    {
        public WebSocketConnectResult(ExtWebSocket webSocket, string extensions)
        {
            WebSocket = webSocket;
            Extensions = extensions;
        }

        public ExtWebSocket WebSocket { get; }
        public string Extensions { get; }
    }
}
