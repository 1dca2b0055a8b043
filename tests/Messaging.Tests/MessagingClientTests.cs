/*
 * Runs the messaging client against the tests' own server, which plays each part the client
 * contacts in turn: the match endpoint, the authorization endpoint and the STOMP web socket
 * broker. One test follows a message that needs explicit confirmation from delivery through to the
 * broker's receipt. Another drops the socket and follows the client's session prolongation and
 * reconnect. A third checks that the JSON formatter round-trips a number when the culture uses a
 * decimal comma. Observer classes turn client callbacks into tasks the tests can await, each with
 * a time limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Confirmation;
using Newtonsoft.Json.Linq;
using Nucleus.Delivery;
using Nucleus.Dto;
using Telrania.Serialization.NewtonsoftJson;

namespace Messaging.Tests
{
    public class MessagingClientTests : IDisposable
    {
        /// <summary>
        /// Upper bound on every awaited step, so a client that never answers makes the test fail
        /// instead of hanging.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly TestServer _server = new TestServer();

        public class BonusDto
        {
            public int Amount;
        }

        /// <summary>
        /// Received records every message id that is reported. Confirmed completes on the first
        /// confirmation; TrySetResult ignores any later ones.
        /// </summary>
        private sealed class ConfirmationRecorder : IMessagingConfirmationObserver
        {
            public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
            /// <summary>
            /// Continuations run asynchronously so the awaiting test does not continue inline on
            /// the client's thread that calls the observer.
            /// </summary>
            public readonly TaskCompletionSource<string> Confirmed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            public void MessageReceived(string messageId) => Received.Enqueue(messageId);
            public void MessageConfirmed(string messageId) => Confirmed.TrySetResult(messageId);
            public void Flush(bool leaveLatest = true) { }
        }

        /// <summary>
        /// Declaring the interface again on top of the base class maps IMessagingClientObserver
        /// onto these new methods, so calls through the interface reach them instead of the base's
        /// empty ones.
        /// </summary>
        private sealed class StateRecorder : NullMessagingClientObserver, IMessagingClientObserver
        {
            public readonly TaskCompletionSource<bool> Interrupted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly TaskCompletionSource<bool> ReconnectStarted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public new void ConnectionInterrupted() => Interrupted.TrySetResult(true);
            public readonly TaskCompletionSource<bool> ReconnectDone = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public new void Reconnecting() => ReconnectStarted.TrySetResult(true);
            public new void Reconnected() => ReconnectDone.TrySetResult(true);
        }

        private MessagingClient CreateClient(IMessagingConfirmationObserver confirmations, IMessagingClientObserver observer = null)
        {
            // With no auth retries and a 10 second request timeout, a missing server answer fails
            // quickly. The 200 ms reconnect delay keeps the reconnect test short.
            var factory = new MessagingClientFactory(new JsonDtoFormatter(), messagingClientObserver: observer, confirmationObserver: confirmations, requestTimeoutMs: 10000, authRetriesCount: 0);
            var settings = new MessagingClientSettings(new ClientInfo("1.0", "net", "linux", "6"), reconnectRetryDelayMs: 200,
                deliveryStrategyType: DeliveryStrategyType.Multiple);
            // The header function supplies X-Player, which ServeConnectAsync expects to find on
            // the match request.
            return factory.Create($"http://127.0.0.1:{_server.Port}/match",
                token => Task.FromResult(new Dictionary<string, string> {["X-Player"] = "p-1"}), settings);
        }

        /// <summary>
        /// Serves the match and authorization requests and the STOMP session that follows.
        /// </summary>
        private async Task<(System.Net.WebSockets.WebSocket Server, TestServer.Exchange Exchange, StompFrame Subscribe)> ServeConnectAsync()
        {
            // Each AcceptAsync takes the next TCP connection. RespondAsync closes the connection,
            // so match, auth and socket arrive in that order on three separate connections.
            var match = await _server.AcceptAsync();
            Assert.Equal("/match", match.Target);
            Assert.Equal("p-1", match.Headers["X-Player"]);
            // The token, address and destination returned here are what the auth request and the
            // SUBSCRIBE frame are checked against below.
            await match.RespondAsync(200, $"{{\"token\":\"tok-1\",\"address\":\"http://127.0.0.1:{_server.Port}\",\"destination\":\"/queue/player\"}}");

            var auth = await _server.AcceptAsync();
            Assert.Equal("/auth", auth.Target);
            Assert.Equal("tok-1", (string) JObject.Parse(auth.Body)["accessToken"]);
            await auth.RespondAsync(200, "{\"socketSession\":\"session-7\"}");

            var exchange = await _server.AcceptAsync();
            Assert.Contains("socket_session=session-7", exchange.Target);
            // Upgrades with the v12.stomp sub-protocol and then lets AcceptSessionAsync answer
            // CONNECT and SUBSCRIBE.
            var server = await exchange.UpgradeAsync("v12.stomp");
            var subscribe = await server.AcceptSessionAsync();
            Assert.Equal("/queue/player", subscribe.Headers["destination"]);
            return (server, exchange, subscribe);
        }

        [Fact]
        public async Task A_received_message_is_confirmed_and_the_confirmation_is_delivered()
        {
            var confirmations = new ConfirmationRecorder();
            var client = CreateClient(confirmations);
            var handled = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.Subscribe<BonusDto>("Bonus", (dto, confirm) => { handled.TrySetResult(dto.Amount); confirm(); });

            // Start is not awaited yet, because it depends on the answers that ServeConnectAsync
            // gives.
            var starting = client.Start();
            var (server, _, subscribe) = await ServeConnectAsync();
            await starting.WaitAsync(Wait);
            Assert.True(await client.IsConnected());

            // explicit-confirmation marks the message as one whose handler must call confirm,
            // which the subscription above does once it has recorded the amount.
            await server.SendFrameAsync("MESSAGE", new Dictionary<string, string>
            {
                ["destination"] = "/queue/player",
                ["subscription"] = subscribe.Headers["id"],
                ["message-id"] = "msg-1",
                ["ack"] = "ack-1",
                ["message-type"] = "Bonus",
                ["explicit-confirmation"] = "true"
            }, "{\"Amount\":25}");
            Assert.Equal(25, await handled.Task.WaitAsync(Wait));

            StompFrame send;
            // The client may acknowledge the frame before sending its confirmation; any frame
            // ahead of the SEND must be an ACK.
            while ((send = await server.ReceiveFrameAsync()).Command != "SEND")
                Assert.Equal("ACK", send.Command);
            Assert.Equal("explicit-confirmation", send.Headers["message-type"]);
            Assert.Equal("/queue/player", send.Headers["destination"]);
            var confirmation = JObject.Parse(send.Body);
            Assert.Equal("msg-1", (string) confirmation["messageToConfirm"]["messageId"]);
            Assert.Equal("Bonus", (string) confirmation["messageToConfirm"]["messageType"]);
            // A sent confirmation does not count as confirmed until the broker acknowledges the
            // SEND's receipt header.
            Assert.False(confirmations.Confirmed.Task.IsCompleted);

            await server.SendFrameAsync("RECEIPT", new Dictionary<string, string> {["receipt-id"] = send.Headers["receipt"]});
            Assert.Equal("msg-1", await confirmations.Confirmed.Task.WaitAsync(Wait));
            // The message is reported as received exactly once.
            Assert.Equal(new[] {"msg-1"}, confirmations.Received);

            var disposing = client.DisposeAsync();
            StompFrame disconnect;
            // Frames before DISCONNECT are skipped. DisposeAsync finishes only after the receipt
            // and the answered close below.
            while ((disconnect = await server.ReceiveFrameAsync()).Command != "DISCONNECT")
            {
            }
            await server.SendFrameAsync("RECEIPT", new Dictionary<string, string> {["receipt-id"] = disconnect.Headers["receipt"]});
            await server.AnswerCloseAsync();
            await disposing.WaitAsync(Wait);
        }

        [Fact]
        public async Task A_dropped_connection_interrupts_the_client_and_reconnects_on_the_session()
        {
            var observer = new StateRecorder();
            var client = CreateClient(new ConfirmationRecorder(), observer);
            var starting = client.Start();
            var (_, exchange, _) = await ServeConnectAsync();
            await starting.WaitAsync(Wait);

            // Resets the TCP connection without a close frame, so the client sees an interruption
            // rather than an orderly close.
            exchange.Drop();

            await observer.Interrupted.Task.WaitAsync(Wait);
            await observer.ReconnectStarted.Task.WaitAsync(Wait);
            var prolong = await _server.AcceptAsync();
            // Reconnecting first prolongs the old session on the auth path, then opens a socket
            // with the new session id that is returned.
            Assert.Equal("/auth?socket_session=session-7", prolong.Target);
            await prolong.RespondAsync(200, "{\"socketSession\":\"session-8\"}");
            var exchangeAgain = await _server.AcceptAsync();
            Assert.Contains("socket_session=session-8", exchangeAgain.Target);
            // The new socket needs a full STOMP handshake again before the client reports it is
            // reconnected.
            await (await exchangeAgain.UpgradeAsync("v12.stomp")).AcceptSessionAsync();
            await observer.ReconnectDone.Task.WaitAsync(Wait);
            Assert.True(await client.IsConnected());

            // The connection is dropped before disposing, so nothing answers DISCONNECT and
            // disposal has to finish on its own within Wait.
            exchangeAgain.Drop();
            await client.DisposeAsync().WaitAsync(Wait);
        }

        [Fact]
        public void A_number_the_json_formatter_wrote_reads_back_under_a_comma_decimal_culture()
        {
            var formatter = new DtoFormatter.PrimitiveTypeDtoFormatter(new JsonDtoFormatter());
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes 1.5 as "1,5", so a formatter that followed the current culture would
            // fail the round trip.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, formatter.Deserialize<double>(formatter.Serialize(1.5)));
            }
            finally
            {
                // CurrentCulture is ambient, so it is put back even when the assertion throws, to
                // keep other tests on this thread unaffected.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
