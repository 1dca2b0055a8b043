/*
 * Wraps an ExtWebSocket obtained from an IWebSocketConnector. ConnectAsync may succeed only once
 * per instance. It stores the connector's socket, adds the negotiated extension tokens to Options,
 * and sets CompressionMode from them. Receive, send and close all delegate to that socket through
 * one guard. The two null observer classes satisfy their interfaces with callbacks that do
 * nothing.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.WebSockets.ClientWebSocketCustom;

namespace Nucleus.WebSockets
{
    /// <summary>
    /// A client web socket whose connection is opened by a connector; once open it reads and
    /// writes through the socket the connector made, with the deflate bit per message.
    /// </summary>
    public class CustomClientWebSocket : IClientWebSocket
    {
        private readonly IWebSocketConnector _connector;
        private ExtWebSocket _webSocket;
        private bool _disposed;

        public CustomClientWebSocket(IWebSocketConnector connector)
        {
            _connector = connector;
        }

        public IClientWebSocketOptions Options { get; } = new ClientWebSocketCustom.ClientWebSocketOptions();

        public WebSocketCompressionMode CompressionMode { get; private set; }

        /// <summary>
        /// Before a socket is set, the state is None, or Closed once disposed. After that it is
        /// whatever the connector's socket reports, even after Dispose.
        /// </summary>
        public WebSocketState State => _webSocket?.State ?? (_disposed ? WebSocketState.Closed : WebSocketState.None);

        public async Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(CustomClientWebSocket));
            // Connecting is one-shot: _webSocket is never cleared, so a second call throws even if
            // the first socket has since closed.
            if (_webSocket != null)
                throw new InvalidOperationException("The web socket is already connected");

            var result = await _connector.Connect(uri, Options, cancellationToken).ConfigureAwait(false);
            _webSocket = result.WebSocket;
            // "permessage-deflate; client_no_context_takeover" gives both tokens.
            foreach (var token in (result.Extensions ?? string.Empty).Split(',', ';').Select(t => t.Trim()).Where(t => t.Length > 0))
                Options.NegotiatedExtensions.Add(token);
            // An absent or empty extensions string adds no tokens, giving None. Any
            // permessage-deflate token in the list switches compression on.
            CompressionMode = Options.NegotiatedExtensions.Contains("permessage-deflate")
                ? WebSocketCompressionMode.Compressed
                : WebSocketCompressionMode.None;
        }

        public Task<ExtWebSocketReceiveResult> ExtReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            return Connected.ExtReceiveAsync(buffer, cancellationToken);
        }

        public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, bool compressed, CancellationToken cancellationToken)
        {
            return Connected.SendAsync(buffer, messageType, endOfMessage, compressed, cancellationToken);
        }

        public Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
        {
            return Connected.CloseOutputAsync(closeStatus, statusDescription, cancellationToken);
        }

        public void Dispose()
        {
            // The flag is set first, so ConnectAsync refuses afterwards and State reports Closed
            // even when no socket was ever made.
            _disposed = true;
            _webSocket?.Dispose();
        }

        /// <summary>
        /// Shared guard for the I/O methods: calling them before ConnectAsync has stored a socket
        /// throws InvalidOperationException.
        /// </summary>
        private ExtWebSocket Connected => _webSocket ?? throw new InvalidOperationException("The web socket is not connected");
    }

    /// <summary>
    /// Observer whose callback does nothing, for callers that must supply one but need no
    /// reporting.
    /// </summary>
    public class NullHttpCommunicatorObserver : IHttpCommunicatorObserver
    {
        public void ResponseReceived(Uri uri, int statusCode, string reasonPhrase)
        {
        }
    }

    public class NullWebSocketConnectorObserver : IWebSocketConnectorObserver
    {
        public void Error(WebSocketConnectError error, string target, Exception exception)
        {
        }
    }
}
