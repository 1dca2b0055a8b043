using System;
using System.Net;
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
                var uri = new Uri($"wss://127.0.0.1:{((IPEndPoint) listener.LocalEndpoint).Port}/socket");

                await Assert.ThrowsAsync<WebSocketConnectTimeoutException>(() =>
                    connector.Connect(uri, new ClientWebSocketOptions(), CancellationToken.None).WaitAsync(Wait));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
