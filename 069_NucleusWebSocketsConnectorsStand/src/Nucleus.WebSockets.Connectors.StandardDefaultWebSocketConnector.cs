/*
 * Opens a client WebSocket connection by connecting TCP to the target or its proxy, optionally
 * tunnelling through the proxy, optionally wrapping the stream in TLS, and then running the HTTP
 * upgrade handshake over the resulting stream. Each stage reports its failures to the observer
 * with a stage-specific error kind before rethrowing, except that a WebSocketException passes
 * through the tunnel and handshake stages unreported. TLS authentication and the upgrade handshake
 * each get their own timer of the configured length. After the TCP connect, any failure disposes
 * the stream and therefore the socket.
 */
using Nucleus.WebSockets.ClientWebSocketCustom;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Authentication;

namespace Nucleus.WebSockets.Connectors.Standard {
    public class DefaultWebSocketConnector : IWebSocketConnector {
        /// <summary>
        /// The set of protocols offered to AuthenticateAsClientAsync during TLS negotiation.
        /// </summary>
        private const SslProtocols AllowedSecurityProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
        private readonly HttpCommunicator _httpCommunicator;
        private readonly IWebSocketConnectorObserver _observer;
        private readonly TimeSpan _handshakeTimeout;
        /// <summary>
        /// The timeout is applied separately to each stage: with the default of 15000, TLS
        /// authentication and the upgrade handshake are each limited to 15 seconds.
        /// </summary>
        public DefaultWebSocketConnector(HttpCommunicator httpCommunicator, IWebSocketConnectorObserver observer, Int32 handshakeTimeoutMs = 15000) {
            _httpCommunicator = httpCommunicator;
            _observer = observer;
            _handshakeTimeout = TimeSpan.FromMilliseconds(handshakeTimeoutMs);
        }

        public async Task<WebSocketConnectResult> Connect(Uri uri, IClientWebSocketOptions options, CancellationToken cancellationToken) {
            // TCP goes to the proxy address only when a proxy is set and not bypassed for this
            // uri; the tunnel is still requested for the real uri.
            bool proxy = options.Proxy != null && !options.Proxy.IsBypassed(uri);
            bool secure = uri.Scheme == "wss";
            Uri tcpConnectUri = proxy ? options.Proxy.GetProxy(uri) : uri;

            // The stream owns the socket, so disposing the stream closes the connection.
            Stream stream = new NetworkStream(await ConnectInternal(tcpConnectUri.Host, tcpConnectUri.Port, cancellationToken).ConfigureAwait(false), ownsSocket: true);
            try {
                // Configures a tunnel if the proxy should be used.
                if (proxy) {
                    try {
                        // The tunnel is set up before TLS so that TLS runs end to end with the
                        // target host through the proxy.
                        await _httpCommunicator.EstablishTunnel(uri, stream, cancellationToken).ConfigureAwait(false);
                    } catch (WebSocketException) {
                        throw;
                    } catch (Exception ex) {
                        _observer.Error(WebSocketConnectError.ProxyTunnelError, uri.ToString(), ex);
                        throw;
                    }
                }

                if (secure) {
                    try {
                        // Until authentication succeeds, stream still refers to the plain stream,
                        // which the outer catch disposes on failure.
                        var sslStream = new SslStream(stream);
                        using (var sslTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)) {
                            sslTimeout.CancelAfter(_handshakeTimeout);
                            // This AuthenticateAsClientAsync overload takes no token, so
                            // cancellation or timeout aborts it by disposing the stream under it.
                            using (sslTimeout.Token.Register(s => ((Stream)s).Dispose(), sslStream)) {
                                try {
                                    await sslStream.AuthenticateAsClientAsync(uri.Host, options.ClientCertificates, AllowedSecurityProtocols, checkCertificateRevocation: false).ConfigureAwait(false);
                                } catch (Exception ex) when (sslTimeout.IsCancellationRequested) {
                                    // The disposed stream fails the handshake; the failure is reported as the
                                    // cancellation or the timeout that disposed it.
                                    if (cancellationToken.IsCancellationRequested) {
                                        throw new OperationCanceledException("Operation canceled", ex, cancellationToken);
                                    }
                                    // With the default setting, the message reads "in 15 seconds".
                                    throw new WebSocketConnectTimeoutException(string.Format("Failed to establish SSL connection in {0} seconds", _handshakeTimeout.TotalSeconds), ex);
                                }
                            }
                        }
                        // From here on, the handshake and the WebSocket use the encrypted stream.
                        stream = sslStream;
                    } catch (Exception ex) {
                        // The cancellation and timeout exceptions thrown above are also reported
                        // here as SSL errors.
                        _observer.Error(WebSocketConnectError.EstablishSslConnectionError, uri.ToString(), ex);
                        throw;
                    }
                }

                CancellationTokenSource handshakeTimeout = new CancellationTokenSource();
                handshakeTimeout.CancelAfter(_handshakeTimeout);

                // The linked token fires on either caller cancellation or timeout;
                // handshakeTimeout is kept separate so the catch can tell which one fired.
                CancellationTokenSource linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, handshakeTimeout.Token);

                HandshakeResponse establishResponse;
                try {
                    establishResponse = await _httpCommunicator.Handshake(uri, stream, options, linkedToken.Token).ConfigureAwait(false);
                } catch (WebSocketException) {
                    throw;
                } catch (WebSocketNotAvailableException) {
                    throw;
                } catch (OperationCanceledException ex) {
                    _observer.Error(WebSocketConnectError.WebSocketHandshakeError, uri.ToString(), ex);

                    // If the timer fired, a timeout is reported even when the caller also
                    // cancelled; otherwise the caller's cancellation is rethrown unchanged.
                    if (handshakeTimeout.IsCancellationRequested) {
                        throw new WebSocketConnectTimeoutException(string.Format("Failed to connect to web socket in {0} seconds", _handshakeTimeout.TotalSeconds), ex);
                    } else {
                        throw;
                    }
                } catch (Exception ex) {
                    _observer.Error(WebSocketConnectError.WebSocketHandshakeError, uri.ToString(), ex);
                    throw;
                } finally {
                    // Both sources are disposed once the handshake ends, whether it succeeded or
                    // failed, so the timer does not outlive it.
                    linkedToken.Dispose();
                    handshakeTimeout.Dispose();
                }
                // The subprotocol and extensions negotiated in the handshake configure the socket,
                // and the extensions are also returned to the caller.
                return new WebSocketConnectResult(WebSocketProtocol.CreateFromStream(stream, isServer: false, subProtocol: establishResponse.Subprotocol, enabledExtensions: establishResponse.Extensions, keepAliveInterval: options.KeepAliveInterval), establishResponse.Extensions);
            } catch {
                // This disposes whichever stream is current, plain or TLS, for a failure at any
                // stage after the TCP connect.
                stream.Dispose();
                throw;
            }
        }

        private async Task<Socket> ConnectInternal(String host, Int32 port, CancellationToken cancellationToken) {
            // The DNS lookup does not observe the cancellation token.
            IPAddress[] addresses = await Dns.GetHostAddressesAsync(host).ConfigureAwait(false);
            ExceptionDispatchInfo lastException = null;

            // Addresses are tried in the order DNS returns them, and the first one that connects
            // is returned.
            for (Int32 i = 0; i < addresses.Length; i++) {
                IPAddress address = addresses[i];
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.NoDelay = true;

                try {
                    // ConnectAsync takes no token here, so cancellation disposes the socket; the
                    // resulting ObjectDisposedException is converted to a cancellation.
                    using (cancellationToken.Register(s => ((Socket)s).Dispose(), socket)) {
                        try {
                            await socket.ConnectAsync(address, port).ConfigureAwait(false);
                        } catch (ObjectDisposedException ex) when (cancellationToken.IsCancellationRequested) {
                            throw new OperationCanceledException("Operation canceled", ex, cancellationToken);
                        }
                    }
                    // This catches a cancellation that arrives after the connect completes, so the
                    // connected socket is disposed and not returned.
                    cancellationToken.ThrowIfCancellationRequested();
                    return socket;
                } catch (OperationCanceledException) {
                    socket.Dispose();
                    throw;
                } catch (Exception ex) {
                    // Other failures are reported for each address, and the loop moves on to the
                    // next address.
                    _observer.Error(WebSocketConnectError.TcpConnectError, String.Format("{0}:{1}", address, port), ex);

                    socket.Dispose();
                    lastException = ExceptionDispatchInfo.Capture(ex);
                }
            }

            // The last address's failure is rethrown with its original stack trace; if DNS
            // returned no addresses, nothing was captured and the generic exception is thrown.
            lastException?.Throw();
            throw new WebSocketException("Unable to connect to the remote server");
        }
    }
}
