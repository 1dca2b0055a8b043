using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.WebSockets.ClientWebSocketCustom;

namespace Nucleus.WebSockets
{
    /// <summary>
    /// A client web socket that reports and sets the permessage-deflate bit (RSV1) of each
    /// message, so the transport can inflate and deflate payloads itself.
    /// </summary>
    public interface IClientWebSocket : IDisposable
    {
        IClientWebSocketOptions Options { get; }

        /// <summary>
        /// Compressed once the server has accepted the permessage-deflate extension.
        /// </summary>
        WebSocketCompressionMode CompressionMode { get; }

        WebSocketState State { get; }

        Task ConnectAsync(Uri uri, CancellationToken cancellationToken);

        Task<ExtWebSocketReceiveResult> ExtReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

        Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, bool compressed, CancellationToken cancellationToken);

        Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
    }

    public enum WebSocketCompressionMode
    {
        None,
        Compressed
    }

    /// <summary>
    /// A receive result that also tells whether the message it belongs to is compressed.
    /// </summary>
    public class ExtWebSocketReceiveResult : WebSocketReceiveResult
    {
        public ExtWebSocketReceiveResult(int count, WebSocketMessageType messageType, bool endOfMessage, bool isCompressed,
            WebSocketCloseStatus? closeStatus = null, string closeStatusDescription = null)
            : base(count, messageType, endOfMessage, closeStatus, closeStatusDescription)
        {
            IsCompressed = isCompressed;
        }

        public bool IsCompressed { get; }
    }
}
