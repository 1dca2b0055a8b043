using System;
using System.Collections.Generic;
using System.Linq;
using WebSocket = System.Net.WebSockets.WebSocket;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSockets;
using WebSockets.Sockets;
using WebSocketCloseStatus = WebSockets.WebSocketCloseStatus;
using WebSocketException = WebSockets.WebSocketException;
using WebSocketMessageType = WebSockets.WebSocketMessageType;

namespace Messaging.Tests
{
    public class WebSocketMessageClientTests : IDisposable
    {
        /// <summary>
        /// Twenty seconds is longer than the ten-second timeouts given to the client, so a client
        /// timeout surfaces as the client's own error before WaitAsync gives up.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server, and Dispose
        /// tears it down.
        /// </summary>
        private readonly TestServer _server = new TestServer();

        /// <summary>
        /// Handed to every ClientWebSocket the client builds; it offers a single protection,
        /// TLS12Enabled.
        /// </summary>
        private sealed class SecuritySettings : IWebSocketSecuritySettings
        {
            public IReadOnlyList<SocketProtection> NegotiationProtocols { get; } = new[] {SocketProtection.TLS12Enabled};
        }

        /// <summary>
        /// Every timeout slot in the settings gets ten seconds, and the ping interval stays null
        /// unless a caller passes one. The socket is supplied as a delegate, so the client can
        /// obtain a socket when it connects; the failed-handshake test reuses one client for a
        /// second connect.
        /// </summary>
        private static WebSocketMessageClient CreateClient(TimeSpan? pingInterval = null)
        {
            var timeout = TimeSpan.FromSeconds(10);
            var settings = new WebSocketMessageClientSettings(timeout, timeout, pingInterval, timeout, timeout, timeout, answerPings: true, gracefulClose: true);
            return new WebSocketMessageClient(
                () => new ClientWebSocket(() => new SHA1(), () => new CustomHttpClient(new SocketFactory(new HttpProxyProvider())), () => new SimpleWebSocketRandom(), new SecuritySettings()),
                settings, new WebSocketTraits());
        }

        /// <summary>
        /// Built on each access from the port the server reports.
        /// </summary>
        private Uri ServerUri => new Uri($"ws://127.0.0.1:{_server.Port}/socket");

        /// <summary>
        /// Pass an existing client to reconnect it; otherwise a new one is created.
        /// </summary>
        private async Task<(WebSocketMessageClient Client, WebSocket Server, TestServer.Exchange Exchange)> ConnectAsync(WebSocketMessageClient client = null)
        {
            client ??= CreateClient();
            // The accept is requested before the client connects. The connect task is held
            // unawaited because the client's handshake cannot finish until UpgradeAsync answers
            // it, so awaiting it first would only time out.
            var accepted = _server.AcceptAsync();
            var connecting = client.ConnectAsync(ServerUri, new Dictionary<string, string> {["X-Test"] = "1"});
            var exchange = await accepted;
            // The request target and the extra header prove the client sent its path and custom
            // headers with the upgrade request.
            Assert.Equal("/socket", exchange.Target);
            Assert.Equal("1", exchange.Headers["X-Test"]);
            var server = await exchange.UpgradeAsync();
            await connecting.WaitAsync(Wait);
            return (client, server, exchange);
        }

        [Fact]
        public async Task Connects_exchanges_text_and_binary_messages_pings_and_closes()
        {
            var (client, server, _) = await ConnectAsync();
            var received = new List<WebSocketMessage>();
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the thread that raises the client event.
            var twoMessages = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var pong = new TaskCompletionSource<WebSocketMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            var closed = new TaskCompletionSource<WebSocketConnectionClosedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The list is filled from the event thread; the test reads it only after the second
            // message completes the source.
            client.MessageReceived += e => { received.Add(e.Message); if (received.Count == 2) twoMessages.TrySetResult(true); };
            client.PongReceived += e => pong.TrySetResult(e.Message);
            client.ConnectionClosed += e => closed.TrySetResult(e);
            Assert.True(client.IsConnected);

            await client.SendTextMessageAsync("hello").WaitAsync(Wait);
            var text = await server.ReceiveMessageAsync();
            Assert.Equal(System.Net.WebSockets.WebSocketMessageType.Text, text.Type);
            Assert.Equal("hello", Encoding.UTF8.GetString(text.Bytes));

            // 70000 bytes is more than 65535, so the frame needs the 8-byte extended length;
            // values wrap every 256, for example i = 256 gives 0.
            var payload = Enumerable.Range(0, 70000).Select(i => (byte) i).ToArray();
            await client.SendBinaryMessageAsync(new ArraySegment<byte>(payload)).WaitAsync(Wait);
            var binary = await server.ReceiveMessageAsync();
            Assert.Equal(System.Net.WebSockets.WebSocketMessageType.Binary, binary.Type);
            Assert.Equal(payload, binary.Bytes);

            // The é takes two bytes in UTF-8, which checks that the client decodes multi-byte
            // text.
            await server.SendTextAsync("héllo back");
            await server.SendAsync(new ArraySegment<byte>(new byte[] {1, 2, 3}), System.Net.WebSockets.WebSocketMessageType.Binary, true, CancellationToken.None);
            // The read is started now so it is already pending when the client's close frame
            // arrives later.
            var serverReading = server.ReceiveMessageAsync();
            await twoMessages.Task.WaitAsync(Wait);
            Assert.Equal(WebSocketMessageType.Text, received[0].Type);
            Assert.Equal("héllo back", received[0].Text);
            Assert.Equal(WebSocketMessageType.Binary, received[1].Type);
            Assert.Equal(new byte[] {1, 2, 3}, received[1].Payload.ToArray());

            await client.PingAsync(new ArraySegment<byte>(new byte[] {7})).WaitAsync(Wait);
            Assert.Equal(new byte[] {7}, (await pong.Task.WaitAsync(Wait)).Payload.ToArray());
            // the pong is told before its latency is kept (HandlePong): wait for it
            for (var i = 0; client.Latency == null && i < 100; i++) await Task.Delay(10);
            Assert.NotNull(client.Latency);

            // DisconnectAsync is not awaited yet, because it completes only once the server
            // answers the close frame.
            var disconnecting = client.DisconnectAsync(WebSocketCloseStatus.Normal);
            var close = await serverReading;
            Assert.Equal(System.Net.WebSockets.WebSocketMessageType.Close, close.Type);
            Assert.Equal(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, server.CloseStatus);
            // The server's reply carries status NormalClosure and the reason "bye", which the
            // client must report.
            await server.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            await disconnecting.WaitAsync(Wait);

            var closedArgs = await closed.Task.WaitAsync(Wait);
            // The reason says the client began the handshake, while the close message in the args
            // is the server's reply, hence the reason text "bye".
            Assert.Equal(WebSocketConnectionClosedReason.ClientSentClosingHandshake, closedArgs.Reason);
            Assert.Equal(WebSocketCloseStatus.Normal, closedArgs.CloseMessage.CloseStatus);
            Assert.Equal("bye", closedArgs.CloseMessage.GetReasonText());
            Assert.False(client.IsConnected);
            ((IDisposable) client).Dispose();
        }

        [Fact]
        public async Task Fragmented_messages_are_joined_on_receive_and_split_on_send()
        {
            var (client, server, _) = await ConnectAsync();
            var message = new TaskCompletionSource<WebSocketMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.MessageReceived += e => message.TrySetResult(e.Message);

            // The first frame lacks the end-of-message flag, so the client must hold it until the
            // second frame finishes the message.
            await server.SendTextAsync("first ", endOfMessage: false);
            await server.SendTextAsync("second", endOfMessage: true);
            Assert.Equal("first second", (await message.Task.WaitAsync(Wait)).Text);

            // With a chunk size of 3, the ten characters can go out as frames of 3, 3, 3 and 1.
            // The server side must join them back into one message.
            await client.SendTextMessageAsync("abcdefghij", chunkSize: 3).WaitAsync(Wait);
            Assert.Equal("abcdefghij", Encoding.UTF8.GetString((await server.ReceiveMessageAsync()).Bytes));
            ((IDisposable) client).Dispose();
        }

        [Fact]
        public async Task A_one_frame_message_after_a_fragmented_one_is_received()
        {
            var (client, server, _) = await ConnectAsync();
            var received = new List<string>();
            var two = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.MessageReceived += e => { received.Add(e.Message.Text); if (received.Count == 2) two.TrySetResult(true); };

            // A fragmented message followed by a one-frame message must yield exactly two
            // messages, neither merged with the next nor lost.
            await server.SendTextAsync("first ", endOfMessage: false);
            await server.SendTextAsync("second");
            await server.SendTextAsync("third");
            await two.Task.WaitAsync(Wait);
            Assert.Equal(new[] {"first second", "third"}, received);
            ((IDisposable) client).Dispose();
        }

        [Fact]
        public async Task A_client_whose_handshake_failed_connects_again_and_disconnects()
        {
            var client = CreateClient();
            var accepted = _server.AcceptAsync();
            var connecting = client.ConnectAsync(ServerUri);
            (await accepted).Dispose();
            await Assert.ThrowsAsync<WebSocketException>(() => connecting.WaitAsync(Wait));

            // The same client instance connects again after the failed attempt.
            var (_, server, _) = await ConnectAsync(client);
            // The server's close answer is started before the disconnect so that the client's
            // close frame gets a reply and DisconnectAsync can finish.
            var answering = server.AnswerCloseAsync();
            await client.DisconnectAsync(WebSocketCloseStatus.Normal).WaitAsync(Wait);
            await answering;
            Assert.False(client.IsConnected);
            ((IDisposable) client).Dispose();
        }

        [Fact]
        public async Task A_close_from_the_server_is_answered_and_reported()
        {
            var (client, server, _) = await ConnectAsync();
            var closed = new TaskCompletionSource<WebSocketConnectionClosedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.ConnectionClosed += e => closed.TrySetResult(e);

            // The server starts the close this time, with PolicyViolation and the reason "go
            // away".
            await server.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.PolicyViolation, "go away", CancellationToken.None);
            // The client must answer with a Close frame of its own.
            var answer = await server.ReceiveMessageAsync();
            Assert.Equal(System.Net.WebSockets.WebSocketMessageType.Close, answer.Type);

            var args = await closed.Task.WaitAsync(Wait);
            Assert.Equal(WebSocketConnectionClosedReason.ServerSentClosingHandshake, args.Reason);
            Assert.Equal(WebSocketCloseStatus.PolicyViolation, args.CloseMessage.CloseStatus);
            Assert.Equal("go away", args.CloseMessage.GetReasonText());
            ((IDisposable) client).Dispose();
        }

        [Fact]
        public async Task A_dropped_connection_closes_the_client_with_the_socket_failure()
        {
            var (client, _, exchange) = await ConnectAsync();
            var closed = new TaskCompletionSource<WebSocketConnectionClosedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.ConnectionClosed += e => closed.TrySetResult(e);

            // Cutting the exchange leaves the client with no close handshake, only a socket error.
            exchange.Drop();

            var args = await closed.Task.WaitAsync(Wait);
            Assert.Equal(WebSocketConnectionClosedReason.ConnectionFailed, args.Reason);
            // The socket failure is reported wrapped: the outer exception is
            // WebSocketUnderlyingConnectionException, with the CustomSocketException inside it.
            Assert.IsType<WebSocketUnderlyingConnectionException>(args.Exception);
            Assert.IsType<CustomSocketException>(args.Exception.InnerException);
            Assert.False(client.IsConnected);
            // After the failure, sending fails at once with a fixed message and never reaches the
            // socket.
            var error = await Assert.ThrowsAsync<WebSocketException>(() => client.SendTextMessageAsync("late"));
            Assert.Equal("WebSocket is not connected", error.Message);
            ((IDisposable) client).Dispose();
        }

        [Fact]
        public async Task A_continuation_without_a_first_frame_fails_the_connection()
        {
            var (client, _, exchange) = await ConnectAsync();
            var closed = new TaskCompletionSource<WebSocketConnectionClosedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.ConnectionClosed += e => closed.TrySetResult(e);

            // FIN set, opcode 0 (continuation), one unmasked byte.
            await exchange.WriteRawAsync(0x80, 0x01, (byte) 'x');

            // A continuation frame with no message in progress breaks the protocol, so the
            // connection fails with WebSocketProtocolException.
            var args = await closed.Task.WaitAsync(Wait);
            Assert.Equal(WebSocketConnectionClosedReason.ConnectionFailed, args.Reason);
            Assert.IsType<WebSocketProtocolException>(args.Exception);
            ((IDisposable) client).Dispose();
        }

        [Fact]
        public async Task A_refused_upgrade_fails_the_handshake()
        {
            var client = CreateClient();
            var accepted = _server.AcceptAsync();
            var connecting = client.ConnectAsync(ServerUri);
            // The server answers the upgrade with a plain 404 instead of switching protocols.
            await (await accepted).RespondAsync(404);

            var error = await Assert.ThrowsAsync<WebSocketHandshakeException>(() => connecting.WaitAsync(Wait));
            // The error records that it arose from the server's response, carries the 404 status
            // and must force the socket closed.
            Assert.Equal(WebSocketHandshakeException.When.ServerResponse, error.OccuredOn);
            Assert.Equal(404, error.ResponseInfo.StatusCode);
            Assert.Equal(WebSocketExceptionSeverity.MustForceClose, error.Severity);
            Assert.False(client.IsConnected);
        }

        public void Dispose()
        {
            // Frees the server's listener after each test.
            _server.Dispose();
        }
    }
}
