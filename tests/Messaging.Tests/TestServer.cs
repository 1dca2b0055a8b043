/*
 * Provides a loopback server for the messaging tests, along with helpers for the server end of a
 * web socket and for STOMP frames. AcceptAsync takes one TCP connection and parses its HTTP
 * request head and body into an Exchange. The Exchange then either answers with JSON and closes,
 * upgrades to a server-side web socket (optionally with deflate), or resets the connection. The
 * WebSocket extension methods reassemble whole messages, answer the close handshake and send text.
 * The STOMP layer builds and parses frames, skips heart-beats and plays a broker's CONNECT and
 * SUBSCRIBE replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Messaging.Tests
{
    /// <summary>
    /// The tests' own server on 127.0.0.1: plain HTTP answers and web socket upgrades, one
    /// connection at a time, framed by the framework's server-side web socket.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and Port reads the chosen one back.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public TestServer()
        {
            _listener.Start();
        }

        public int Port => ((IPEndPoint) _listener.LocalEndpoint).Port;

        public async Task<Exchange> AcceptAsync()
        {
            // Fails after 20 seconds if the client never connects, instead of waiting forever.
            var client = await _listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(20));
            var stream = client.GetStream();
            var lines = new List<string>();
            var line = new StringBuilder();
            var one = new byte[1];
            // Reads the head one byte at a time so nothing after the blank line is taken from the
            // stream; the body or the web socket frames stay unread for later steps.
            while (await stream.ReadAsync(one, 0, 1) == 1)
            {
                if (one[0] == '\r') continue;
                if (one[0] != '\n') { line.Append((char) one[0]); continue; }
                // An empty line ends the head. The first line is the request line, and the rest
                // are headers.
                if (line.Length == 0) break;
                lines.Add(line.ToString());
                line.Clear();
            }
            // Case-insensitive because header names may arrive in any case, and lookups such as
            // Sec-WebSocket-Key must still find them.
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 1; i < lines.Count; i++)
            {
                var colon = lines[i].IndexOf(':');
                // Split at the first colon so values that contain colons, such as host:port, stay
                // whole.
                headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            var body = string.Empty;
            // A body is read only when Content-Length is present; otherwise Body stays empty.
            if (headers.TryGetValue("Content-Length", out var length))
            {
                var bytes = new byte[int.Parse(length)];
                await stream.ReadExactlyAsync(bytes, 0, bytes.Length);
                body = Encoding.UTF8.GetString(bytes);
            }
            // The request line is method, target and protocol; the target keeps its query, which
            // the tests search for session ids.
            var parts = lines[0].Split(' ');
            return new Exchange(client, stream, parts[0], parts[1], headers, body);
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        internal sealed class Exchange : IDisposable
        {
            private readonly TcpClient _client;
            private readonly NetworkStream _stream;

            public Exchange(TcpClient client, NetworkStream stream, string method, string target, Dictionary<string, string> headers, string body)
            {
                _client = client;
                _stream = stream;
                Method = method;
                Target = target;
                Headers = headers;
                Body = body;
            }

            public string Method { get; }
            public string Target { get; }
            public Dictionary<string, string> Headers { get; }
            public string Body { get; }

            public async Task RespondAsync(int status, string json = null)
            {
                var body = Encoding.UTF8.GetBytes(json ?? string.Empty);
                // Connection: close together with the Dispose below ties each exchange to one
                // connection, so the client's next request arrives on a new one.
                var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} Status\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                await _stream.WriteAsync(head, 0, head.Length);
                await _stream.WriteAsync(body, 0, body.Length);
                Dispose();
            }

            /// <summary>
            /// With deflate, permessage-deflate is accepted with client_no_context_takeover and the
            /// server keeps its own context across messages.
            /// </summary>
            public async Task<WebSocket> UpgradeAsync(string subProtocol = null, bool deflate = false)
            {
                // The handshake answer is the Base64 of SHA-1 over the client's key joined with
                // the protocol's fixed suffix; the client rejects the upgrade if this value does
                // not match.
                var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(Headers["Sec-WebSocket-Key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var head = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n" +
                           (subProtocol != null ? "Sec-WebSocket-Protocol: " + subProtocol + "\r\n" : string.Empty) +
                           (deflate ? "Sec-WebSocket-Extensions: permessage-deflate; client_no_context_takeover\r\n" : string.Empty) + "\r\n";
                var bytes = Encoding.ASCII.GetBytes(head);
                await _stream.WriteAsync(bytes, 0, bytes.Length);
                // The web socket is framed over the same stream that the head was read from and
                // written to. A zero keep-alive interval means the server sends no pings of its
                // own.
                return WebSocket.CreateFromStream(_stream, new WebSocketCreationOptions
                {
                    IsServer = true, SubProtocol = subProtocol, KeepAliveInterval = TimeSpan.Zero,
                    DangerousDeflateOptions = deflate ? new WebSocketDeflateOptions {ClientContextTakeover = false, ServerContextTakeover = true} : null
                });
            }

            /// <summary>
            /// Writes bytes straight to the TCP stream, without web socket framing.
            /// </summary>
            public Task WriteRawAsync(params byte[] bytes)
            {
                return _stream.WriteAsync(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Drops the TCP connection without a close frame.
            /// </summary>
            public void Drop()
            {
                // Lingering with a zero timeout makes closing send a reset instead of an orderly
                // shutdown.
                _client.Client.LingerState = new LingerOption(true, 0);
                _client.Dispose();
            }

            public void Dispose()
            {
                _client.Dispose();
            }
        }
    }

    internal static class ServerWebSocketExtensions
    {
        public static async Task<(WebSocketMessageType Type, byte[] Bytes)> ReceiveMessageAsync(this WebSocket socket)
        {
            // Fragments are appended into a single buffer until the message ends, so callers
            // always get whole messages.
            var buffer = new byte[64 * 1024];
            using var message = new MemoryStream();
            // One 20 second limit covers all the reads for a message.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            while (true)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                message.Write(buffer, 0, result.Count);
                // A Close is returned as soon as it arrives, together with any bytes received with
                // it.
                if (result.MessageType == WebSocketMessageType.Close || result.EndOfMessage)
                    return (result.MessageType, message.ToArray());
            }
        }

        /// <summary>
        /// Reads until the client's close frame and answers it.
        /// </summary>
        public static async Task AnswerCloseAsync(this WebSocket socket)
        {
            // Messages before the client's Close are discarded.
            while ((await socket.ReceiveMessageAsync()).Type != WebSocketMessageType.Close)
            {
            }
            // Completes the close handshake from the server's side.
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }

        public static Task SendTextAsync(this WebSocket socket, string text, bool endOfMessage = true)
        {
            return socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, endOfMessage, CancellationToken.None);
        }
    }

    /// <summary>
    /// Reads and writes STOMP frames on the server side, for the tests' broker.
    /// </summary>
    internal sealed class StompFrame
    {
        public string Command;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public string Body = string.Empty;

        public static StompFrame Parse(byte[] bytes)
        {
            // The trailing NUL that Build adds and STOMP requires is removed before splitting.
            var text = Encoding.UTF8.GetString(bytes).TrimEnd('\0');
            // The first blank line divides the head from the body; a frame without one has an
            // empty body.
            var split = text.IndexOf("\n\n", StringComparison.Ordinal);
            var head = (split < 0 ? text : text.Substring(0, split)).Split('\n');
            var frame = new StompFrame {Command = head[0], Body = split < 0 ? string.Empty : text.Substring(split + 2)};
            for (var i = 1; i < head.Length; i++)
            {
                var colon = head[i].IndexOf(':');
                // Header values are split at the first colon and kept raw, so escapes such as \c
                // are not decoded.
                frame.Headers[head[i].Substring(0, colon)] = head[i].Substring(colon + 1);
            }
            return frame;
        }

        /// <summary>
        /// Headers are written in the dictionary's order and without escaping, so callers pass
        /// escaped values themselves.
        /// </summary>
        public static byte[] Build(string command, IDictionary<string, string> headers, string body = "")
        {
            var text = new StringBuilder(command).Append('\n');
            foreach (var header in headers)
                text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            text.Append('\n').Append(body).Append('\0');
            return Encoding.UTF8.GetBytes(text.ToString());
        }
    }

    internal static class StompServerExtensions
    {
        public static async Task<StompFrame> ReceiveFrameAsync(this WebSocket socket)
        {
            while (true)
            {
                var (_, bytes) = await socket.ReceiveMessageAsync();
                // Skips empty messages and bare newlines, which are STOMP heart-beats, until a
                // real frame arrives.
                if (bytes.Length > 0 && bytes[0] != '\n')
                    return StompFrame.Parse(bytes);
            }
        }

        public static Task SendFrameAsync(this WebSocket socket, string command, IDictionary<string, string> headers, string body = "")
        {
            // Each frame goes as a single, complete binary message.
            return socket.SendAsync(new ArraySegment<byte>(StompFrame.Build(command, headers, body)), WebSocketMessageType.Binary, true, CancellationToken.None);
        }

        /// <summary>
        /// Answers CONNECT and SUBSCRIBE as a broker does and returns the SUBSCRIBE frame.
        /// </summary>
        public static async Task<StompFrame> AcceptSessionAsync(this WebSocket socket)
        {
            var connect = await socket.ReceiveFrameAsync();
            Assert.Equal("CONNECT", connect.Command);
            // The client has to offer STOMP 1.2 exactly.
            Assert.Equal("1.2", connect.Headers["accept-version"]);
            // Heart-beat 0,0 turns heart-beats off in both directions.
            await socket.SendFrameAsync("CONNECTED", new Dictionary<string, string> {["version"] = "1.2", ["session"] = "stomp-session", ["heart-beat"] = "0,0"});
            var subscribe = await socket.ReceiveFrameAsync();
            Assert.Equal("SUBSCRIBE", subscribe.Command);
            // The SUBSCRIBE receipt is answered here, so callers only need to send MESSAGE frames
            // afterwards.
            await socket.SendFrameAsync("RECEIPT", new Dictionary<string, string> {["receipt-id"] = subscribe.Headers["receipt"]});
            return subscribe;
        }
    }
}
