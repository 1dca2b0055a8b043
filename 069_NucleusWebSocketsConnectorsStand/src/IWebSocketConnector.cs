using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.WebSockets.ClientWebSocketCustom;

namespace Nucleus.WebSockets
{
    /// <summary>
    /// Opens the connection for a client web socket: TCP, an optional proxy tunnel, TLS and the
    /// opening handshake.
    /// </summary>
    public interface IWebSocketConnector
    {
        Task<WebSocketConnectResult> Connect(Uri uri, IClientWebSocketOptions options, CancellationToken cancellationToken);
    }

    public enum WebSocketConnectError
    {
        TcpConnectError,
        ProxyTunnelError,
        EstablishSslConnectionError,
        WebSocketHandshakeError
    }

    /// <summary>
    /// Told about each step of a connect that failed, with the address it was aimed at.
    /// </summary>
    public interface IWebSocketConnectorObserver
    {
        void Error(WebSocketConnectError error, string target, Exception exception);
    }

    /// <summary>
    /// Told about each HTTP response the communicator reads: the proxy's answer to a tunnel
    /// request and the server's answer to the opening handshake.
    /// </summary>
    public interface IHttpCommunicatorObserver
    {
        void ResponseReceived(Uri uri, int statusCode, string reasonPhrase);
    }
}
