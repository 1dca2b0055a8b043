/*
 * Exercises two transport paths without a real server. The web socket connector must give up a TLS
 * handshake that is never answered. The long polling transport runs through an HTTP handler that
 * answers every request itself: it returns one preset body for the first poll, holds later polls
 * open and fails every send. With that handler, one test checks that a failed POST fails the
 * queued send job, and another checks that a Close frame arriving in a poll raises the transport's
 * Stopped event.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Nucleus;
using Nucleus.Endpoint;
using Nucleus.Logging;
using Nucleus.Transports;
using Nucleus.WebSockets;
using Nucleus.WebSockets.ClientWebSocketCustom;
using Nucleus.WebSockets.Connectors.Standard;

namespace Messaging.Tests
{
    /// <summary>
    /// The transports' ways to the server below a connection: the web socket connector and the
    /// long polling transport.
    /// </summary>
    public class NucleusTransportTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly LogContext _logContext = new LogContext("test");

        /// <summary>
        /// Answers the first poll with the given body, holds the later polls until they are
        /// cancelled and fails every send as the platform does when the device has no network.
        /// </summary>
        private sealed class OfflineSendHandler : HttpClientHandler
        {
            /// <summary>
            /// Body returned by the first poll, so each test decides what the transport reads
            /// first.
            /// </summary>
            private readonly byte[] _firstPoll;
            /// <summary>
            /// Counted with Interlocked so that only one poll gets the preset answer even when
            /// polls overlap.
            /// </summary>
            private int _polls;

            public OfflineSendHandler(byte[] firstPoll)
            {
                _firstPoll = firstPoll;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Sends go out as POST and always fail here; polls take the other branch.
                if (request.Method == HttpMethod.Post)
                {
                    throw new HttpRequestException("No network", new InvalidOperationException("No network"));
                }
                if (Interlocked.Increment(ref _polls) > 1)
                {
                    // Later polls wait until the transport cancels them, which ends in a
                    // cancellation exception instead of a response.
                    await Task.Delay(Timeout.Infinite, cancellationToken);
                }
                return new HttpResponseMessage(HttpStatusCode.OK) {Content = new ByteArrayContent(_firstPoll)};
            }
        }

        private Task StartAsync(LongPollingTransport transport, Nucleus.Channels.Channel<Job<byte[]>> jobs)
        {
            // The handler overrides SendAsync without calling base, so nothing ever connects to
            // this address.
            var endpoint = new DefaultConnectionEndpoint("http://127.0.0.1:1", null, "session-1", "/queue/updates", "/auth");
            var request = new TransportRequest(endpoint, new CompressionSettings(false)).WithTransportType(TransportType.LongPolling);
            // Jobs written to the given channel are what the transport sends; the second,
            // unbounded channel receives what it reads.
            return transport.Start(request, ChannelConnection.Create(jobs, Nucleus.Channels.Channel.CreateUnbounded<byte[]>()), TransferMode.Binary, "connection-1", CancellationToken.None).WaitAsync(Wait);
        }

        [Fact]
        public async Task The_connector_gives_up_a_tls_handshake_that_the_server_never_answers()
        {
            // The listener's backlog accepts the TCP connection; nothing ever answers on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var connector = new DefaultWebSocketConnector(new HttpCommunicator(new NullHttpCommunicatorObserver(), _logContext),
                    new NullWebSocketConnectorObserver(), handshakeTimeoutMs: 500);
                // wss forces a TLS handshake, and the listener never accepts the connection or
                // answers it.
                var uri = new Uri($"wss://127.0.0.1:{((IPEndPoint) listener.LocalEndpoint).Port}/socket");

                await Assert.ThrowsAsync<WebSocketConnectTimeoutException>(() =>
                    connector.Connect(uri, new ClientWebSocketOptions(), CancellationToken.None).WaitAsync(Wait));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task A_long_polling_send_without_network_fails_the_sent_message()
        {
            var jobs = Nucleus.Channels.Channel.CreateUnbounded<Job<byte[]>>();
            // An empty first poll gives the transport nothing to read, so only the send path
            // matters here.
            var transport = new LongPollingTransport(new NucleusContext(), _logContext, new OfflineSendHandler(new byte[0]));
            await StartAsync(transport, jobs);

            var job = new Job<byte[]>(new byte[] {1, 2, 3}, CancellationToken.None);
            Assert.True(jobs.Writer.TryWrite(job));

            // The POST's HttpRequestException reaches the job as a TransportConnectException on
            // its Completion.
            await Assert.ThrowsAsync<TransportConnectException>(() => job.Completion.WaitAsync(Wait));
            // Stopped without grace because the send path is unusable.
            await transport.Stop(graceful: false).WaitAsync(Wait);
        }

        [Fact]
        public async Task A_long_polling_close_from_the_server_stops_the_transport()
        {
            // One Close frame: type 0 and the reason's length, both as 4-byte big-endian numbers.
            var reason = System.Text.Encoding.UTF8.GetBytes("Session expired");
            // For "Session expired" (15 bytes) the frame is 23 bytes long. Bytes 0 to 3 hold type
            // 0, bytes 4 to 6 stay zero, byte 7 holds 15, and the reason starts at byte 8.
            var close = new byte[8 + reason.Length];
            // Only the length's lowest byte is written, which holds for any reason shorter than
            // 256 bytes.
            close[7] = (byte) reason.Length;
            reason.CopyTo(close, 8);
            var stopped = new TaskCompletionSource<TransportException>(TaskCreationOptions.RunContinuationsAsynchronously);
            var jobs = Nucleus.Channels.Channel.CreateUnbounded<Job<byte[]>>();
            var transport = new LongPollingTransport(new NucleusContext(), _logContext, new OfflineSendHandler(close));
            // Subscribed before starting, so a stop caused by the very first poll is not missed.
            transport.Stopped += e => stopped.TrySetResult(e);

            await StartAsync(transport, jobs);

            await stopped.Task.WaitAsync(Wait);
        }
    }
}
