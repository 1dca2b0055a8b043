/*
 * Tests a connection built from the requested transport factory and the STOMP protocol factory
 * against the tests' own server. StartAsync opens the web socket, has the server answer CONNECT
 * and SUBSCRIBE, and returns the server socket, the HTTP exchange and the SUBSCRIBE frame. Each
 * test then sends frames from that socket and checks what the connection passes on and what it
 * writes back: message delivery and acknowledgement, header escaping, bodies spread over several
 * reads, compressed messages, deduplication of redelivered messages, a broker error during
 * connect, and a dropped socket.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nucleus;
using Nucleus.Delivery;
using Nucleus.Dto;
using Nucleus.Endpoint;
using Nucleus.Logging;
using Nucleus.Protocols;
using Nucleus.Protocols.Stomp;
using Nucleus.Transports;

namespace Messaging.Tests
{
    /// <summary>
    /// A connection as the messaging client builds it: web socket transport from the requested
    /// transport factory, STOMP protocol from the STOMP protocol factory.
    /// </summary>
    public class StompConnectionTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly TestServer _server = new TestServer();
        private readonly LogContext _logContext = new LogContext("test");

        private Connection<Message<string>> CreateConnection(DeliveryStrategyType deliveryStrategy)
        {
            // The delivery strategy decides the SUBSCRIBE frame's ack mode; Individual is checked
            // below to give client-individual.
            var settings = new NucleusClientSettings(new ClientInfo("1.0", "net", "linux", "6"), deliveryStrategyType: deliveryStrategy);
            return new Connection<Message<string>>(new RequestedTransportFactory(_logContext),
                new StompProtocolFactory(settings, new StompMessageHistory(), _logContext), _logContext);
        }

        private ConnectionRequest CreateRequest(bool compress = false)
        {
            var endpoint = new DefaultConnectionEndpoint($"http://127.0.0.1:{_server.Port}", null, "session-1", "/queue/updates", "/auth");
            // Compression here is what sets up the permessage-deflate offer that the compressed
            // test checks for.
            return new ConnectionRequest(endpoint, new CompressionSettings(compress), TransportType.WebSocket, TransferMode.Binary, null);
        }

        private async Task<(System.Net.WebSockets.WebSocket Server, TestServer.Exchange Exchange, StompFrame Subscribe)> StartAsync(
            Connection<Message<string>> connection, bool compress = false)
        {
            // Waiting for the TCP connection starts before Start, so the test gets hold of it as
            // soon as the client connects.
            var accepted = _server.AcceptAsync();
            var starting = connection.Start(CreateRequest(compress), CancellationToken.None);
            var exchange = await accepted;
            Assert.Contains("socket_session=session-1", exchange.Target);
            Assert.Contains("transport_type=websocket", exchange.Target);
            // The client asks for the v12.stomp sub-protocol, and the server's upgrade answers
            // with the same value.
            Assert.Equal("v12.stomp", exchange.Headers["Sec-WebSocket-Protocol"]);
            var server = await exchange.UpgradeAsync("v12.stomp", compress);
            var subscribe = await server.AcceptSessionAsync();
            // Awaited only after CONNECT and SUBSCRIBE have been answered; the broker error test
            // shows that Start waits for the CONNECTED frame.
            await starting.WaitAsync(Wait);
            return (server, exchange, subscribe);
        }

        private static Task SendMessageAsync(System.Net.WebSockets.WebSocket server, StompFrame subscribe, string id, string ack, string body)
        {
            // The message carries the subscription's own destination and id, so it matches what
            // the connection subscribed to.
            return server.SendFrameAsync("MESSAGE", new Dictionary<string, string>
            {
                ["destination"] = subscribe.Headers["destination"],
                ["subscription"] = subscribe.Headers["id"],
                ["message-id"] = id,
                ["ack"] = ack
            }, body);
        }

        [Fact]
        public async Task Connects_subscribes_receives_a_message_and_acknowledges_it()
        {
            var connection = CreateConnection(DeliveryStrategyType.Individual);
            var received = new TaskCompletionSource<Message<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            connection.MessageReceived += (c, m) => { received.TrySetResult(m); return Task.CompletedTask; };

            var (server, _, subscribe) = await StartAsync(connection);
            Assert.True(connection.IsConnected);
            Assert.Equal("/queue/updates", subscribe.Headers["destination"]);
            Assert.Equal("client-individual", subscribe.Headers["ack"]);

            // Header values escape ':' as \c both ways; the body spans several socket reads.
            var body = "{\"value\":\"" + new string('x', 10000) + "\"}";
            // On the wire these are m\c1 and ack\c1. The connection unescapes the message id to
            // m:1.
            await SendMessageAsync(server, subscribe, "m\\c1", "ack\\c1", body);
            var message = await received.Task.WaitAsync(Wait);
            Assert.Equal("m:1", message.Id);
            Assert.Equal(body, message.Payload);

            var ack = await server.ReceiveFrameAsync();
            Assert.Equal("ACK", ack.Command);
            // The ACK carries the ack header escaped again, and StompFrame.Parse leaves escapes as
            // they are.
            Assert.Equal("ack\\c1", ack.Headers["id"]);
            Assert.Equal(subscribe.Headers["id"], ack.Headers["subscription"]);

            // A graceful stop sends DISCONNECT with a receipt and finishes only after the RECEIPT
            // and the answered close.
            var stopping = connection.Stop(graceful: true);
            var disconnect = await server.ReceiveFrameAsync();
            Assert.Equal("DISCONNECT", disconnect.Command);
            await server.SendFrameAsync("RECEIPT", new Dictionary<string, string> {["receipt-id"] = disconnect.Headers["receipt"]});
            await server.AnswerCloseAsync();
            await stopping.WaitAsync(Wait);
            Assert.False(connection.IsConnected);
        }

        [Fact]
        public async Task Compressed_messages_are_inflated_with_the_servers_context()
        {
            var connection = CreateConnection(DeliveryStrategyType.Auto);
            var payloads = new List<string>();
            var second = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            connection.MessageReceived += (c, m) => { payloads.Add(m.Payload); if (payloads.Count == 2) second.TrySetResult(true); return Task.CompletedTask; };
            var (server, exchange, subscribe) = await StartAsync(connection, compress: true);
            // The client offers client_no_context_takeover, and the server echoes it back in the
            // accepted extension.
            Assert.Equal("permessage-deflate; client_no_context_takeover", exchange.Headers["Sec-WebSocket-Extensions"]);

            // The second message repeats the first, so it only inflates with the first one's context.
            var body = string.Concat(System.Linq.Enumerable.Repeat("jackpot ", 300));
            await SendMessageAsync(server, subscribe, "m-1", "ack-1", body);
            await SendMessageAsync(server, subscribe, "m-2", "ack-2", body);
            await second.Task.WaitAsync(Wait);
            // Both payloads arrive whole and in order.
            Assert.Equal(new[] {body, body}, payloads);
        }

        [Fact]
        public async Task A_redelivered_message_is_acknowledged_again_but_not_passed_on()
        {
            var connection = CreateConnection(DeliveryStrategyType.Individual);
            var payloads = new List<string>();
            var second = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            connection.MessageReceived += (c, m) => { payloads.Add(m.Payload); if (payloads.Count == 2) second.TrySetResult(true); return Task.CompletedTask; };
            var (server, _, subscribe) = await StartAsync(connection);

            await SendMessageAsync(server, subscribe, "m-1", "ack-1", "first");
            // Same message-id as the first message, with a different body; only the first body may
            // reach the handler.
            await SendMessageAsync(server, subscribe, "m-1", "ack-1", "first again");
            await SendMessageAsync(server, subscribe, "m-2", "ack-2", "second");

            await second.Task.WaitAsync(Wait);
            Assert.Equal(new[] {"first", "second"}, payloads);
            // The duplicate is still acknowledged, so the server sees three ACKs in sending order:
            // ack-1, ack-1, ack-2.
            Assert.Equal("ack-1", (await server.ReceiveFrameAsync()).Headers["id"]);
            Assert.Equal("ack-1", (await server.ReceiveFrameAsync()).Headers["id"]);
            Assert.Equal("ack-2", (await server.ReceiveFrameAsync()).Headers["id"]);
        }

        [Fact]
        public async Task A_broker_error_on_connect_fails_the_start()
        {
            var connection = CreateConnection(DeliveryStrategyType.Auto);
            var accepted = _server.AcceptAsync();
            var starting = connection.Start(CreateRequest(), CancellationToken.None);
            var server = await (await accepted).UpgradeAsync("v12.stomp");
            Assert.Equal("CONNECT", (await server.ReceiveFrameAsync()).Command);
            await server.SendFrameAsync("ERROR", new Dictionary<string, string> {["message"] = "bad login"}, "bad login");
            // Started before the failing Start is awaited, so the client's close after the ERROR
            // frame gets its answer while the start fails.
            var answering = server.AnswerCloseAsync();

            var error = await Assert.ThrowsAsync<ProtocolException>(() => starting.WaitAsync(Wait));
            // An ERROR frame in place of CONNECTED fails Start with a ProtocolException.
            Assert.Contains("Expected Connected frame, got Error frame", error.Message);
            await answering.WaitAsync(Wait);
        }

        [Fact]
        public async Task A_dropped_connection_stops_the_transport_with_an_error()
        {
            var connection = CreateConnection(DeliveryStrategyType.Auto);
            var stopped = new TaskCompletionSource<TransportException>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Completes with the exception that TransportStopped reports.
            connection.TransportStopped += (c, e) => stopped.TrySetResult(e);
            var (_, exchange, _) = await StartAsync(connection);

            // The reset with no close frame makes the client's socket read fail.
            exchange.Drop();

            var error = await stopped.Task.WaitAsync(Wait);
            Assert.NotNull(error);
            // Because of the reset, the base cause of the stop is a WebSocketException.
            Assert.IsType<System.Net.WebSockets.WebSocketException>(error.InnerException.GetBaseException());
            Assert.False(connection.IsConnected);
            // After the transport has stopped, sending is refused instead of being queued.
            await Assert.ThrowsAsync<InvalidOperationException>(() => connection.Send(new Message<string>("late"), CancellationToken.None));
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
