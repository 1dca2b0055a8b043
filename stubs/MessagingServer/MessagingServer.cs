// Stand-in for the messaging cluster that 039's messaging client connects to (through 066's
// connections, 067's STOMP 1.2 and 068/069/083's web sockets): POST /match gives a player's
// access token, this server's address and the player's queue; POST /auth trades the token (or
// prolongs a socket session given as socket_session) for a new socket session; a web socket
// upgrade with that session speaks STOMP as a broker does: CONNECT is answered CONNECTED, each
// frame that asks for a receipt gets one, acknowledgements and the client's SENDs (its message
// confirmations among them) are kept, and DISCONNECT ends the session. Messages to the players
// come from the server's side through Publish, to each live subscription.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class MessagingServer : StandInServer
    {
        private readonly ConcurrentDictionary<string, string> _accessTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _socketSessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<StompSession, bool> _live = new ConcurrentDictionary<StompSession, bool>();
        private CancellationToken _stopping;
        private int _players;
        private int _messages;

        /// <summary>The frames the clients sent (SEND, ACK, NACK), in order.</summary>
        public readonly ConcurrentQueue<StompFrame> Received = new ConcurrentQueue<StompFrame>();

        private MessagingServer()
        {
        }

        public static async Task<MessagingServer> StartAsync(int port)
        {
            var server = new MessagingServer();
            await server.ListenAsync(port);
            return server;
        }

        /// <summary>The clients connected now (their STOMP sessions).</summary>
        public int Connections => _live.Count;

        /// <summary>The url a client's match request goes to.</summary>
        public string MatchingUrl => Url + "/match";

        /// <summary>
        /// Sends a message of the type to each live subscription; the number of subscriptions that got it.
        /// </summary>
        public async Task<int> Publish(string messageType, string body, bool explicitConfirmation = false)
        {
            var sent = 0;
            foreach (var session in _live.Keys)
            {
                foreach (var subscription in session.Subscriptions)
                {
                    var id = "message-" + Interlocked.Increment(ref _messages);
                    var headers = new Dictionary<string, string>
                    {
                        ["destination"] = subscription.Value, ["subscription"] = subscription.Key, ["message-id"] = id, ["ack"] = id,
                        ["message-type"] = messageType, ["content-type"] = "application/json"
                    };
                    if (explicitConfirmation)
                    {
                        headers["explicit-confirmation"] = "true";
                    }

                    await session.Send(new StompFrame("MESSAGE", headers, body));
                    sent++;
                }
            }

            return sent;
        }

        protected override void Map(WebApplication app)
        {
            app.UseWebSockets();
            _stopping = app.Lifetime.ApplicationStopping;
            app.MapPost("/match", Match);
            app.MapPost("/auth", Authorize);
            app.Map("/", Connect);
        }

        private Task Match(HttpContext context)
        {
            var token = NewToken("access");
            var player = "player-" + Interlocked.Increment(ref _players);
            _accessTokens[token] = player;
            return WriteJson(context.Response, new JObject { ["token"] = token, ["address"] = Url, ["destination"] = "/queue/" + player });
        }

        private async Task Authorize(HttpContext context)
        {
            var body = await ReadJson(context.Request);
            string previous = context.Request.Query["socket_session"];
            string player;
            var known = previous != null
                ? _socketSessions.TryRemove(previous, out player)
                : _accessTokens.TryGetValue((string)body["accessToken"] ?? string.Empty, out player);
            if (!known)
            {
                context.Response.StatusCode = 401;
                return;
            }

            var session = NewToken("socket");
            _socketSessions[session] = player;
            await WriteJson(context.Response, new JObject { ["socketSession"] = session });
        }

        private async Task Connect(HttpContext context)
        {
            string session = context.Request.Query["socket_session"];
            if (!context.WebSockets.IsWebSocketRequest || session == null || !_socketSessions.ContainsKey(session))
            {
                context.Response.StatusCode = context.WebSockets.IsWebSocketRequest ? 401 : 400;
                return;
            }

            using var socket = await context.WebSockets.AcceptWebSocketAsync(context.WebSockets.WebSocketRequestedProtocols.FirstOrDefault());
            // A client still connected when the server stops is cut off, as the server goes away.
            using var stopped = _stopping.Register(socket.Abort);
            var stomp = new StompSession(socket);
            try
            {
                await Serve(stomp, session);
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException)
            {
                // The client went away without closing.
            }
            finally
            {
                _live.TryRemove(stomp, out _);
            }
        }

        private async Task Serve(StompSession stomp, string session)
        {
            StompFrame frame;
            while ((frame = await stomp.Receive()) != null)
            {
                // BEGIN, COMMIT and ABORT fall through untouched, so a SEND that names a
                // transaction is queued in Received at once, where STOMP 1.2 holds it until COMMIT
                // and drops it on ABORT.
                switch (frame.Command)
                {
                    case "CONNECT":
                    case "STOMP":
                        // These headers go through Escape like any other frame's, while STOMP 1.2
                        // leaves CONNECT and CONNECTED headers unescaped.
                        await stomp.Send(new StompFrame("CONNECTED", new Dictionary<string, string>
                        {
                            ["version"] = "1.2", ["session"] = session, ["heart-beat"] = "0,0"
                        }));
                        _live[stomp] = true;
                        break;
                    case "SUBSCRIBE":
                        stomp.Subscriptions[frame.Header("id")] = frame.Header("destination");
                        break;
                    case "UNSUBSCRIBE":
                        stomp.Subscriptions.TryRemove(frame.Header("id"), out _);
                        break;
                    case "SEND":
                    case "ACK":
                    case "NACK":
                        Received.Enqueue(frame);
                        break;
                }

                var receipt = frame.Header("receipt");
                if (receipt != null)
                {
                    await stomp.Send(new StompFrame("RECEIPT", new Dictionary<string, string> { ["receipt-id"] = receipt }));
                }

                if (frame.Command == "DISCONNECT")
                {
                    _live.TryRemove(stomp, out _);
                    await stomp.Close();
                    return;
                }
            }
        }

        private sealed class StompSession
        {
            private readonly WebSocket _socket;
            private readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);

            /// <summary>Subscription id to destination.</summary>
            public readonly ConcurrentDictionary<string, string> Subscriptions = new ConcurrentDictionary<string, string>();

            public StompSession(WebSocket socket)
            {
                _socket = socket;
            }

            /// <summary>The next frame (heart-beats skipped), or null once the client closed.</summary>
            public async Task<StompFrame> Receive()
            {
                var buffer = new byte[16 * 1024];
                while (true)
                {
                    using var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await Close();
                            return null;
                        }

                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);

                    var text = Encoding.UTF8.GetString(message.ToArray());
                    if (text.Trim('\r', '\n', '\0').Length > 0)
                    {
                        return StompFrame.Parse(text);
                    }
                }
            }

            public async Task Send(StompFrame frame)
            {
                await _sending.WaitAsync();
                try
                {
                    await _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(frame.ToString())), WebSocketMessageType.Binary, true, CancellationToken.None);
                }
                finally
                {
                    _sending.Release();
                }
            }

            public async Task Close()
            {
                if (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseReceived)
                {
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
            }
        }
    }

    /// <summary>A STOMP 1.2 frame: its command, headers (escaped as 1.2 says) and body.</summary>
    public sealed class StompFrame
    {
        public StompFrame(string command, IDictionary<string, string> headers, string body = "")
        {
            Command = command;
            Headers = headers;
            Body = body;
        }

        public string Command { get; }
        public IDictionary<string, string> Headers { get; }
        public string Body { get; }

        public string Header(string name) => Headers.TryGetValue(name, out var value) ? value : null;

        public static StompFrame Parse(string text)
        {
            text = text.TrimStart('\r', '\n');
            var end = text.IndexOf("\n\n", StringComparison.Ordinal);
            var head = (end < 0 ? text : text.Substring(0, end)).Replace("\r\n", "\n").Split('\n');
            var headers = new Dictionary<string, string>();
            foreach (var line in head.Skip(1))
            {
                var colon = line.IndexOf(':');
                var name = Unescape(line.Substring(0, colon));
                if (!headers.ContainsKey(name))
                {
                    headers[name] = Unescape(line.Substring(colon + 1));
                }
            }

            // A content-length header is not read, so the body always ends at its first NUL, while
            // STOMP 1.2 reads exactly content-length octets when that header is present, so such a
            // body may hold NULs.
            var body = end < 0 ? string.Empty : text.Substring(end + 2);
            var nul = body.IndexOf('\0');
            return new StompFrame(head[0], headers, nul < 0 ? body : body.Substring(0, nul));
        }

        public override string ToString()
        {
            var text = new StringBuilder(Command).Append('\n');
            foreach (var header in Headers)
            {
                text.Append(Escape(header.Key)).Append(':').Append(Escape(header.Value)).Append('\n');
            }

            return text.Append('\n').Append(Body).Append('\0').ToString();
        }

        private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");

        private static string Unescape(string value) => value.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\c", ":").Replace("\\\\", "\\");
    }
}
