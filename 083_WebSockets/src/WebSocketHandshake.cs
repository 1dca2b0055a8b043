/*
 * Builds and checks the RFC 6455 opening handshake. The request needs RandomKeyBytes set and
 * ValidateHandshakeRequest called before it is sent, since that call fills the upgrade headers;
 * the response info then checks the server's answer against the same request's key. The response
 * info owns the HTTP response and disposes it with itself, and the uri helpers decide which
 * schemes count as web socket and which as secure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WebSockets
{
    /// <summary>
    /// The client's opening handshake (RFC 6455 section 4.1).
    /// </summary>
    public sealed class WebSocketHandshakeRequest : HttpGetRequest
    {
        /// <summary>
        /// Checked case-insensitively, so "host" or "UPGRADE" among the additional headers is
        /// rejected as well.
        /// </summary>
        private static readonly string[] ReservedHeaders = { "Host", "Upgrade", "Connection", "Sec-WebSocket-Key", "Sec-WebSocket-Version" };

        private readonly IReadOnlyDictionary<string, string> _additionalHeaders;

        public WebSocketHandshakeRequest(Uri uri, IReadOnlyDictionary<string, string> additionalHeaders) : base(uri)
        {
            _additionalHeaders = additionalHeaders ?? new Dictionary<string, string>();
        }

        public byte[] RandomKeyBytes { get; set; }

        /// <summary>
        /// Sixteen bytes encode to a 24-character base64 string ending in "==".
        /// </summary>
        public string Key => Convert.ToBase64String(RandomKeyBytes);

        public void ValidateHandshakeRequest()
        {
            if (!WebSocketUriUtils.IsWebSocketUri(Uri))
                throw new WebSocketHandshakeException("Web socket uri must have the ws or wss scheme", this);
            if (RandomKeyBytes == null || RandomKeyBytes.Length != 16)
                throw new WebSocketHandshakeException("Sec-WebSocket-Key must be 16 random bytes", this);
            var reserved = _additionalHeaders.Keys.FirstOrDefault(k => ReservedHeaders.Contains(k, StringComparer.OrdinalIgnoreCase));
            if (reserved != null)
                throw new WebSocketHandshakeException("Additional headers can't set " + reserved, this);

            // Headers are written only after every check passes, and the additional headers after
            // the fixed ones; the reserved-name check keeps them from replacing these.
            Headers["Upgrade"] = "websocket";
            Headers["Connection"] = "Upgrade";
            Headers["Sec-WebSocket-Key"] = Key;
            Headers["Sec-WebSocket-Version"] = "13";
            foreach (var header in _additionalHeaders)
                Headers[header.Key] = header.Value;
        }
    }

    /// <summary>
    /// The server's answer to the opening handshake, checked against the request (RFC 6455
    /// section 4.1, steps 1 to 4 of the client's validation).
    /// </summary>
    public sealed class WebSocketHandshakeResponseInfo : IDisposable
    {
        /// <summary>
        /// Fixed value from RFC 6455 that both sides append to the key before hashing.
        /// </summary>
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly ISHA1Hash _sha1Hash;

        public WebSocketHandshakeResponseInfo(HttpResponse response, ISHA1Hash sha1Hash)
        {
            Response = response ?? throw new ArgumentNullException(nameof(response));
            _sha1Hash = sha1Hash;
        }

        public HttpResponse Response { get; }

        public void ValidateHandshakeResponse(WebSocketHandshakeRequest request)
        {
            // Any other status, 200 included, fails, and the exception keeps the response for
            // inspection.
            if (Response.StatusCode != 101)
                throw Fail(request, "Server answered with status " + Response.StatusCode + " instead of 101");
            if (!string.Equals(Response.GetHeader("Upgrade"), "websocket", StringComparison.OrdinalIgnoreCase))
                throw Fail(request, "Upgrade header is not 'websocket'");
            var connection = Response.GetHeader("Connection") ?? string.Empty;
            // Connection may hold a list, so "keep-alive, Upgrade" passes; a missing header
            // becomes an empty string and fails.
            if (!connection.Split(',').Any(v => string.Equals(v.Trim(), "Upgrade", StringComparison.OrdinalIgnoreCase)))
                throw Fail(request, "Connection header is not 'Upgrade'");
            var expectedAccept = Convert.ToBase64String(_sha1Hash.ComputeHash(Encoding.ASCII.GetBytes(request.Key + AcceptGuid)));
            // The expected value is base64(SHA-1(key + GUID)); the comparison is exact and
            // case-sensitive, and a missing header fails.
            if (Response.GetHeader("Sec-WebSocket-Accept") != expectedAccept)
                throw Fail(request, "Sec-WebSocket-Accept does not match the key");
        }

        private WebSocketHandshakeException Fail(WebSocketHandshakeRequest request, string message)
        {
            return new WebSocketHandshakeException(message, request, Response);
        }

        public void Dispose()
        {
            Response.Dispose();
        }
    }

    internal static class WebSocketUriUtils
    {
        public static Uri GetWebSocketUri(string host, int port, bool secure)
        {
            return new UriBuilder(secure ? "wss" : "ws", host, port).Uri;
        }

        public static bool IsSecureUri(Uri uri)
        {
            return uri.Scheme == "wss";
        }

        public static bool IsWebSocketUri(Uri uri)
        {
            // IsAbsoluteUri comes first because reading Scheme on a relative Uri throws.
            return uri.IsAbsoluteUri && (uri.Scheme == "ws" || uri.Scheme == "wss");
        }
    }
}
