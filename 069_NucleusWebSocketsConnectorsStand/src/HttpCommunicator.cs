/*
 * Performs the plain-HTTP exchanges that come before web socket framing on an already opened
 * stream: an optional CONNECT request to a proxy, then the RFC 6455 upgrade request. Both write
 * their request as ASCII and read the reply head with ReadResponseAsync, which stops exactly at
 * the blank line, so the stream is left at the first frame. Every reply that parses is reported to
 * the observer before the caller checks its status. Handshake checks the upgrade headers, the
 * accept hash and the chosen sub-protocol, and returns what the server agreed to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Logging;
using Nucleus.WebSockets.ClientWebSocketCustom;

namespace Nucleus.WebSockets
{
    /// <summary>
    /// The HTTP exchanges before web socket framing starts: the proxy CONNECT tunnel and the
    /// RFC 6455 opening handshake.
    /// </summary>
    public class HttpCommunicator
    {
        /// <summary>
        /// Fixed GUID defined by RFC 6455, from which the server derives its accept value together
        /// with the key.
        /// </summary>
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        /// <summary>
        /// Cap of 64 KiB on the reply head, which is read byte by byte.
        /// </summary>
        private const int MaxHeaderBytes = 64 * 1024;
        private static readonly Logger Log = LogManager.GetLogger(nameof(HttpCommunicator));

        private readonly IHttpCommunicatorObserver _observer;
        private readonly LogContext _logContext;

        public HttpCommunicator(IHttpCommunicatorObserver observer, LogContext logContext)
        {
            _observer = observer;
            _logContext = logContext;
        }

        /// <summary>
        /// The proxy is asked for host:port with the port always written out. Only a 200 opens the
        /// tunnel; any other status becomes an IOException that carries the proxy's answer.
        /// </summary>
        public async Task EstablishTunnel(Uri uri, Stream stream, CancellationToken cancellationToken)
        {
            var authority = uri.Host + ":" + uri.Port;
            await WriteAsync(stream, "CONNECT " + authority + " HTTP/1.1\r\nHost: " + authority + "\r\n\r\n", cancellationToken).ConfigureAwait(false);
            var response = await ReadResponseAsync(uri, stream, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode != 200)
                throw new IOException($"Proxy refused the tunnel to {authority}: {response.StatusCode} {response.ReasonPhrase}");
        }

        /// <summary>
        /// Any answer other than 101 means the server does not offer web sockets here; an answer
        /// that breaks the handshake rules is a web socket error.
        /// </summary>
        public async Task<HandshakeResponse> Handshake(Uri uri, Stream stream, IClientWebSocketOptions options, CancellationToken cancellationToken)
        {
            // Sixteen random bytes, base64-encoded into 24 characters, as RFC 6455 requires for
            // the key.
            var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            var request = new StringBuilder();
            request.Append("GET ").Append(uri.PathAndQuery).Append(" HTTP/1.1\r\n");
            // Default ports are left out of Host.
            request.Append("Host: ").Append(uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port).Append("\r\n");
            request.Append("Upgrade: websocket\r\nConnection: Upgrade\r\n");
            request.Append("Sec-WebSocket-Key: ").Append(key).Append("\r\nSec-WebSocket-Version: 13\r\n");
            if (options.RequestedSubProtocols.Count > 0)
                request.Append("Sec-WebSocket-Protocol: ").Append(string.Join(", ", options.RequestedSubProtocols)).Append("\r\n");
            if (options.RequestedExtensions.Count > 0)
                request.Append("Sec-WebSocket-Extensions: ").Append(string.Join("; ", options.RequestedExtensions)).Append("\r\n");
            // The cookie container is queried with an http or https address, so wss maps to https
            // and any other scheme to http.
            var cookies = options.Cookies?.GetCookieHeader(new UriBuilder(uri) {Scheme = uri.Scheme == "wss" ? "https" : "http"}.Uri);
            if (!string.IsNullOrEmpty(cookies))
                request.Append("Cookie: ").Append(cookies).Append("\r\n");
            request.Append("\r\n");

            Log.Debug(_logContext, "Sending web socket handshake to " + uri);
            await WriteAsync(stream, request.ToString(), cancellationToken).ConfigureAwait(false);
            var response = await ReadResponseAsync(uri, stream, cancellationToken).ConfigureAwait(false);

            // Any status other than 101, such as 200 or 404, means no upgrade took place; it is
            // reported as not available rather than as a protocol error.
            if (response.StatusCode != 101)
                throw new WebSocketNotAvailableException($"Server answered the web socket handshake with {response.StatusCode} {response.ReasonPhrase}");
            // Connection may hold a list such as "keep-alive, Upgrade", so each comma-separated
            // token is compared on its own.
            if (!string.Equals(response.GetHeader("Upgrade"), "websocket", StringComparison.OrdinalIgnoreCase) ||
                !(response.GetHeader("Connection") ?? string.Empty).Split(',').Any(v => string.Equals(v.Trim(), "Upgrade", StringComparison.OrdinalIgnoreCase)))
                throw new WebSocketException(WebSocketError.HeaderError, "Handshake response does not upgrade to websocket");
            // The expected value is the base64 of the SHA-1 of the key text followed by the GUID,
            // and it is compared case-sensitively.
            var expectedAccept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + AcceptGuid)));
            if (response.GetHeader("Sec-WebSocket-Accept") != expectedAccept)
                throw new WebSocketException(WebSocketError.HeaderError, "Sec-WebSocket-Accept does not match the key");
            var subProtocol = response.GetHeader("Sec-WebSocket-Protocol");
            // A missing sub-protocol header is accepted and yields null, but one the client did
            // not offer fails the handshake.
            if (subProtocol != null && !options.RequestedSubProtocols.Contains(subProtocol))
                throw new WebSocketException(WebSocketError.UnsupportedProtocol, "Server chose a sub-protocol that was not requested: " + subProtocol);
            return new HandshakeResponse(subProtocol, response.GetHeader("Sec-WebSocket-Extensions"));
        }

        private static Task WriteAsync(Stream stream, string text, CancellationToken cancellationToken)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
        }

        /// <summary>
        /// Reads byte by byte up to the empty line, so no web socket frame after the headers is
        /// consumed.
        /// </summary>
        private async Task<HttpResponseHead> ReadResponseAsync(Uri uri, Stream stream, CancellationToken cancellationToken)
        {
            // Reads one byte per call, drops CR and ends each line at LF; the empty line ends the
            // head. Each byte becomes one char, so header text is taken byte for byte.
            var lines = new List<string>();
            var line = new StringBuilder();
            var one = new byte[1];
            for (var total = 0; ; total++)
            {
                // Every byte read counts, CRs included, and a head beyond about 64 KiB fails.
                if (total > MaxHeaderBytes)
                    throw new WebSocketException(WebSocketError.HeaderError, "Response headers are too long");
                if (await stream.ReadAsync(one, 0, 1, cancellationToken).ConfigureAwait(false) == 0)
                    throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely, "Connection closed before the response headers ended");
                if (one[0] == '\r')
                    continue;
                if (one[0] != '\n')
                {
                    line.Append((char) one[0]);
                    continue;
                }
                if (line.Length == 0)
                    break;
                lines.Add(line.ToString());
                line.Clear();
            }

            // Splitting into at most three parts lets the reason phrase keep its spaces. Example:
            // "HTTP/1.1 101 Switching Protocols" gives status 101 and reason "Switching
            // Protocols".
            var status = lines.Count > 0 ? lines[0].Split(new[] {' '}, 3) : new string[0];
            if (status.Length < 2 || !int.TryParse(status[1], out var statusCode))
                throw new WebSocketException(WebSocketError.HeaderError, "Malformed HTTP status line");
            var head = new HttpResponseHead(statusCode, status.Length > 2 ? status[2] : string.Empty);
            // Header names match case-insensitively. A repeated header keeps its last value, and
            // lines with no name before a colon are skipped.
            foreach (var header in lines.Skip(1))
            {
                var colon = header.IndexOf(':');
                if (colon > 0)
                    head.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            // Reported for every reply that parses, whatever its status.
            _observer.ResponseReceived(uri, head.StatusCode, head.ReasonPhrase);
            return head;
        }

        private sealed class HttpResponseHead
        {
            public HttpResponseHead(int statusCode, string reasonPhrase)
            {
                StatusCode = statusCode;
                ReasonPhrase = reasonPhrase;
            }

            public int StatusCode { get; }
            public string ReasonPhrase { get; }
            public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public string GetHeader(string name) => Headers.TryGetValue(name, out var value) ? value : null;
        }
    }
}
