/*
 * Builds the connection that later reads and writes go through: picks a proxy, connects TCP to the
 * proxy or the host, tunnels with CONNECT when proxied, and layers TLS for wss using the target
 * host's name. The resulting CustomSocket owns the TcpClient and the final stream, exposing it
 * through SocketStream so later failures surface as CustomSocketException. While connecting,
 * socket, IO and authentication errors map to CustomSocketException and anything else is rethrown,
 * with the half-built connection disposed in each case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets.Sockets
{
    /// <summary>
    /// Opens TCP connections, through an HTTP CONNECT tunnel when the proxy provider names a proxy,
    /// and wraps wss connections in TLS.
    /// </summary>
    public sealed class SocketFactory : ISocketFactory
    {
        private readonly IHttpProxyProvider _proxyProvider;

        public SocketFactory(IHttpProxyProvider proxyProvider)
        {
            _proxyProvider = proxyProvider;
        }

        public async Task<ISocket> ConnectAsync(Uri uri, IReadOnlyList<SocketProtection> protections, CancellationToken cancellationToken)
        {
            // With no provider, or a null proxy, the connection goes straight to the host.
            var proxy = _proxyProvider?.GetProxy(uri);
            var endpoint = proxy ?? uri;
            // NoDelay turns off Nagle's algorithm so small writes such as frames are sent without
            // waiting to be coalesced.
            var tcpClient = new System.Net.Sockets.TcpClient { NoDelay = true };
            Stream stream = null;
            try
            {
                await tcpClient.ConnectAsync(endpoint.Host, endpoint.Port, cancellationToken);
                stream = tcpClient.GetStream();
                if (proxy != null)
                    await OpenTunnelAsync(stream, uri, cancellationToken);
                if (WebSocketUriUtils.IsSecureUri(uri))
                {
                    var sslStream = new SslStream(stream);
                    // Assigned before authenticating so a failed handshake disposes the SslStream,
                    // which by default also closes the network stream beneath it.
                    stream = sslStream;
                    await sslStream.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                    {
                        TargetHost = uri.Host,
                        EnabledSslProtocols = ToSslProtocols(protections)
                    }, cancellationToken);
                }
                return new CustomSocket(tcpClient, stream);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Dispose(tcpClient, stream);
                // The platform error code is cast across; a code with no named member here keeps
                // its number.
                throw new CustomSocketException(ex.Message, (SocketError) ex.SocketErrorCode, ex);
            }
            catch (Exception ex) when (ex is IOException || ex is AuthenticationException)
            {
                // IO and TLS failures carry no socket code, so they get the generic value -1.
                Dispose(tcpClient, stream);
                throw new CustomSocketException(ex.Message, SocketError.SocketError, ex);
            }
            catch
            {
                // Cancellation and the tunnel's own exceptions, including
                // CustomHttpClientException when the proxy closes early, pass through after
                // cleanup.
                Dispose(tcpClient, stream);
                throw;
            }
        }

        private static void Dispose(System.Net.Sockets.TcpClient tcpClient, Stream stream)
        {
            stream?.Dispose();
            tcpClient.Dispose();
        }

        private static async Task OpenTunnelAsync(Stream stream, Uri uri, CancellationToken cancellationToken)
        {
            var authority = uri.Host + ":" + uri.Port;
            var request = Encoding.ASCII.GetBytes("CONNECT " + authority + " HTTP/1.1\r\nHost: " + authority + "\r\n\r\n");
            await stream.WriteAsync(request, 0, request.Length, cancellationToken);
            // Reading the whole header block, not just the status line, leaves the stream at the
            // first byte the tunnel carries, ready for TLS or the handshake.
            var statusLine = await CustomHttpClient.ReadHeaderBlockAsync(stream, cancellationToken);
            var parts = statusLine[0].Split(' ');
            // Only the exact status code 200 opens the tunnel; "HTTP/1.1 407 Proxy Authentication
            // Required" is refused.
            if (parts.Length < 2 || parts[1] != "200")
                throw new CustomSocketException("Proxy refused the tunnel: " + statusLine[0], SocketError.ConnectionRefused);
        }

        /// <summary>
        /// SSL 3 is no longer offered by the platform, so it adds no protocol; with none left the
        /// system's default protocols are used.
        /// </summary>
        private static SslProtocols ToSslProtocols(IReadOnlyList<SocketProtection> protections)
        {
            // Flags are ORed, so repeated entries are harmless: TLS11Enabled and TLS12Enabled give
            // Tls11 | Tls12.
            var result = SslProtocols.None;
            if (protections == null)
                return result;
            foreach (var protection in protections)
            {
#pragma warning disable SYSLIB0039
                if (protection == SocketProtection.TLS11Enabled)
                    result |= SslProtocols.Tls11;
#pragma warning restore SYSLIB0039
                if (protection == SocketProtection.TLS12Enabled)
                    result |= SslProtocols.Tls12;
            }
            return result;
        }

        /// <summary>
        /// Owns both the client and its stream and releases them together in Dispose.
        /// </summary>
        private sealed class CustomSocket : ISocket
        {
            private readonly System.Net.Sockets.TcpClient _tcpClient;

            public CustomSocket(System.Net.Sockets.TcpClient tcpClient, Stream stream)
            {
                _tcpClient = tcpClient;
                Stream = new SocketStream(stream);
            }

            public Stream Stream { get; }

            public void Dispose()
            {
                Stream.Dispose();
                _tcpClient.Dispose();
            }
        }

        /// <summary>
        /// Passes reads and writes to the connection and turns its failures, and an end of stream
        /// in the middle of a read, into CustomSocketException.
        /// </summary>
        private sealed class SocketStream : Stream
        {
            private readonly Stream _inner;

            public SocketStream(Stream inner)
            {
                _inner = inner;
            }

            public override bool CanRead => _inner.CanRead;
            public override bool CanSeek => false;
            public override bool CanWrite => _inner.CanWrite;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // The synchronous overloads block on the asynchronous ones, so both paths share
                // the same exception mapping.
                return ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                int read;
                try
                {
                    read = await _inner.ReadAsync(buffer, offset, count, cancellationToken);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    throw Translate(ex);
                }
                // A zero-byte result for a non-empty request means the peer closed, so callers
                // never see end of stream as a 0 return; a request for 0 bytes still returns 0.
                if (read == 0 && count > 0)
                    throw new CustomSocketException("Connection closed by the remote host", SocketError.ConnectionReset);
                return read;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                WriteAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
            }

            public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                try
                {
                    await _inner.WriteAsync(buffer, offset, count, cancellationToken);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    throw Translate(ex);
                }
            }

            public override void Flush() => _inner.Flush();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _inner.Dispose();
                base.Dispose(disposing);
            }

            private static CustomSocketException Translate(Exception ex)
            {
                // A socket failure wrapped in the IOException supplies its code; otherwise -1 is
                // used.
                var socketException = ex.InnerException as System.Net.Sockets.SocketException;
                var error = socketException != null ? (SocketError) socketException.SocketErrorCode : SocketError.SocketError;
                return new CustomSocketException(ex.Message, error, ex);
            }
        }
    }

    /// <summary>
    /// Takes the proxy the system is set up with for the destination, if any.
    /// </summary>
    public sealed class HttpProxyProvider : IHttpProxyProvider
    {
        public Uri GetProxy(Uri destination)
        {
            // The ws or wss destination is rewritten as http or https, keeping host and port, so
            // the system proxy is consulted as for the matching HTTP request.
            var httpDestination = new UriBuilder(destination) { Scheme = WebSocketUriUtils.IsSecureUri(destination) ? "https" : "http" }.Uri;
            var proxy = System.Net.Http.HttpClient.DefaultProxy;
            // Null when there is no system proxy or the destination bypasses it, which makes the
            // factory connect directly.
            return proxy == null || proxy.IsBypassed(httpDestination) ? null : proxy.GetProxy(httpDestination);
        }
    }
}
