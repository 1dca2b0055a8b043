/*
 * Connects a transport and a protocol through two unbounded in-memory channels, one carrying send
 * jobs and one carrying received payloads, and exposes the protocol's events as its own. Start
 * moves the state from Initial to Connecting and then to Connected using compare-and-swap, starts
 * the transport, and only then creates and starts the protocol. A transport stop sets
 * Disconnected, detaches all handlers, stops the protocol non-gracefully and raises
 * TransportStopped. Send and incoming-message forwarding proceed only while the state is
 * Connected, and Stop is a no-op unless a start was attempted first.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Channels;
using Nucleus.Compression;
using Nucleus.Extensions;
using Nucleus.Logging;
using Nucleus.Protocols;
using Nucleus.Transports;

namespace Nucleus
{
    public partial class Connection<TMessage> : IConnection<TMessage>
    {
        /// <summary>
        /// Triggered when a message has been successfully delivered.
        /// </summary>
        public event Action<IConnection<TMessage>, string> MessageDelivered = delegate { };

        /// <summary>
        /// Triggered when the heartbeat was lost.
        /// </summary>
        public event Action<IConnection<TMessage>> HeartbeatLost = delegate { };

        /// <summary>
        /// Trigger when the heartbeat has been restored.
        /// </summary>
        public event Action<IConnection<TMessage>> HeartbeatRestored = delegate { };

        /// <summary>
        /// Triggered when an error related to protocol occurred.
        /// </summary>
        public event Action<IConnection<TMessage>, string> ProtocolErrorOccurred = delegate { };

        /// <summary>
        /// Triggered when a message has been received.
        /// </summary>
        public event Func<IConnection<TMessage>, TMessage, Task> MessageReceived;

        /// <summary>
        /// Triggered when the transport stopped.
        /// </summary>
        public event Action<IConnection<TMessage>, TransportException> TransportStopped = delegate { };

        /// <summary>
        /// Gets a value indicating whether connection is connected.
        /// </summary>
        public bool IsConnected => _connectionState == State.Connected;

        /// <summary>
        /// Taken from the request at the start of Start and used to tag every log line and
        /// exception message.
        /// </summary>
        public string ConnectionId { get; private set; }

        static readonly Logger Log = LogManager.GetLogger("Connection");

        readonly ITransportFactory _transportFactory;

        readonly IProtocolFactory<TMessage, ConnectionRequest> _protocolFactory;

        readonly LogContext _logContext;

        /// <summary>
        /// Holds one of the State constants. It is read directly by IsConnected, Send and
        /// OnProtocolMessageReceived, and every change goes through Interlocked so that concurrent
        /// Start, Stop and transport-stop handlers see one consistent transition.
        /// </summary>
        volatile int _connectionState = State.Initial;

        /// <summary>
        /// Null until Start creates it, which is why Stop and the unsubscribe helpers check it
        /// first.
        /// </summary>
        ITransport _transport;

        /// <summary>
        /// Assigned only after the transport has started successfully, so a failed transport start
        /// leaves it null.
        /// </summary>
        IProtocol<TMessage> _protocol;

        public Connection(ITransportFactory transportFactory,
            IProtocolFactory<TMessage, ConnectionRequest> protocolFactory, LogContext logContext)
        {
            _transportFactory = transportFactory;
            _protocolFactory = protocolFactory;
            _logContext = logContext;
        }

        /// <summary>
        /// Starts connection.
        /// </summary>
        /// <param name="request">Connection request.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that represents this operation.</returns>
        public async Task Start(ConnectionRequest request, CancellationToken cancellationToken)
        {
            // Assigned before the state check, so the exception below can include the id.
            ConnectionId = request.ConnectionId;

            // Only the first Start call finds Initial and proceeds. A second call, or a call after
            // Stop, sees Connecting, Connected or Disconnected and throws, so a connection
            // instance can be started at most once.
            var origState =
                Interlocked.CompareExchange(ref _connectionState, State.Connecting, State.Initial);
            if (origState != State.Initial)
            {
                throw new InvalidOperationException($"ConnectionId {ConnectionId}: Cannot start a connection that is not in the {nameof(State.Initial)} state.");
            }

            // Must be assigned before CreateTransportRequest, which reads
            // _transport.TransportType.
            _transport = _transportFactory.CreateTransport(request.PreferredTransportType);

            var transportRequest = CreateTransportRequest(request);

            // Both channels are unbounded, so a writer never waits for free capacity.
            var sendJobsChannel = Channel.CreateUnbounded<Job<byte[]>>();
            var receivedPayloadsChannel = Channel.CreateUnbounded<byte[]>();
            
            sendJobsChannel.Reader.Completion.AvoidUnobserved(_logContext);
            receivedPayloadsChannel.Reader.Completion.AvoidUnobserved(_logContext);

            // The same two channels are passed in opposite order for each side, so whatever one
            // side writes is what the other side reads.
            var transportSide = ChannelConnection.Create(sendJobsChannel, receivedPayloadsChannel);
            var protocolSide = ChannelConnection.Create(receivedPayloadsChannel, sendJobsChannel);

            // On success this also moves the state to Connected, before the protocol even exists.
            await StartTransport(request, cancellationToken, transportRequest, transportSide).ConfigureAwait(false);

            _protocol = _protocolFactory.Create(protocolSide, request);

            try
            {
                // StartProtocol has already detached the transport and protocol handlers when it
                // throws, so the transport stop below is not handled by OnTransportStopped.
                await StartProtocol().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The transport is stopped instead of the whole connection to provide an ability to obtain state and
                // reconnect the connection.
                if (_transport != null)
                {
                    await _transport.Stop(graceful: true).ConfigureAwait(false);
                }
                // Rethrows the original exception with its stack trace preserved.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }

        TransportRequest CreateTransportRequest(ConnectionRequest request)
        {
            var endpoint = request.Endpoint;
            // The sub-protocol name is fixed, while the endpoint, compression, transport type and
            // transport settings all come from the request or the created transport.
            var transportRequest =
                new TransportRequest(endpoint, request.CompressionSettings)
                    .WithSubProtocol("v12.stomp")
                    .WithTransportType(_transport.TransportType)
                    .WithTransportsSettings(request.TransportsSettings);

            // A proxy is added only when the endpoint declares one; otherwise the request carries
            // no proxy settings.
            if (endpoint.HasProxy)
            {
                transportRequest = transportRequest.WithProxy(endpoint.ProxyHost, endpoint.ProxyPort);
            }
            return transportRequest;
        }

        async Task StartTransport(ConnectionRequest request, CancellationToken cancellationToken,
            TransportRequest transportRequest, ChannelConnection<Job<byte[]>, byte[]> transportSide)
        {
            try
            {
                await _transport.Start(transportRequest, transportSide, request.PreferredTransferMode, ConnectionId,
                    cancellationToken).ConfigureAwait(false);

                // Handlers are attached only after the transport start completes, so a Stopped
                // event raised while starting never reaches OnTransportStopped.
                SubscribeToTransportEvents();
            }
            catch (OperationCanceledException)
            {
                // Unsubscribe from events because other side will stop transport at some point, and we don't 
                // wan't to handle the same exception twice.
                UnsubscribeFromTransportEvents();

                // Exchange rather than compare-and-swap, because Disconnected must win whatever
                // state a concurrent Stop left behind.
                Interlocked.Exchange(ref _connectionState, State.Disconnected);
                Log.Info(_logContext, $"ConnectionId {ConnectionId}: Transport start cancelled");

                throw;
            }
            catch (TransportException ex)
            {
                // Unsubscribe from events because other side will stop transport at some point, and we don't 
                // wan't to handle the same exception twice.
                UnsubscribeFromTransportEvents();

                Interlocked.Exchange(ref _connectionState, State.Disconnected);
                Log.Error(_logContext, $"ConnectionId {ConnectionId}: Failed to start transport", ex);

                throw;
            }

            // This fails if Stop or OnTransportStopped set Disconnected while the transport was
            // starting. For example, a Stop during start leaves the value at 3, which is not
            // Connecting (1), so Start throws.
            var origState = Interlocked.CompareExchange(ref _connectionState, State.Connected, State.Connecting);
            if (origState != State.Connecting)
            {
                throw new InvalidOperationException($"ConnectionId {ConnectionId}: Connection is in invalid state.");
            }
        }

        async Task StartProtocol()
        {
            // Handlers are attached before the protocol starts, so errors, deliveries or heartbeat
            // changes raised during the start are already forwarded.
            SubscribeToProtocolEvents();

            try
            {
                await _protocol.Start(ConnectionId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception type only chooses the log level and text; every case detaches all
                // handlers and is rethrown.
                if (ex is OperationCanceledException)
                {
                    Log.Info(_logContext, $"ConnectionId {ConnectionId}: Protocol start cancelled");
                }
                else if (ex is ProtocolException)
                {
                    Log.Error(_logContext, $"ConnectionId {ConnectionId}: Failed to start protocol", ex);
                }
                else
                {
                    Log.Error(_logContext, $"ConnectionId {ConnectionId}: Unexpected exception", ex);
                }

                // Removes the transport handlers as well, so the caller's transport stop after
                // this failure is not reported as TransportStopped.
                UnsubscribeFromEvents();
                throw;
            }
        }

        /// <summary>
        /// Stops connection.
        /// </summary>
        /// <param name="graceful">Value indicating whether graceful stop is required.</param>
        public async Task Stop(bool graceful)
        {
            // The state is set to Disconnected unconditionally, and the previous value decides
            // whether cleanup is needed. This makes repeated Stop calls, and a Stop on a
            // never-started connection, return early.
            var origState = Interlocked.Exchange(ref _connectionState, State.Disconnected);
            Log.Info(_logContext, $"ConnectionId {ConnectionId}: Stop(graceful = {graceful}) called");

            if (origState == State.Initial || origState == State.Disconnected)
            {
                Log.Info(_logContext,
                    $"ConnectionId {ConnectionId}: State value is {origState}. No need to clean up");
                return;
            }

            // Handlers are detached before stopping, so stopping the transport here does not run
            // OnTransportStopped or raise TransportStopped.
            UnsubscribeFromEvents();

            // The protocol is stopped before the transport it sends through. Either object may be
            // null if Stop lands during Start.
            if (_protocol != null)
            {
                await _protocol.Stop(graceful).ConfigureAwait(false);
            }

            if (_transport != null)
            {
                await _transport.Stop(graceful).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the message over the connection.
        /// </summary>
        /// <param name="message">Message to send.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that represents this operation.</returns>
        public async Task Send(TMessage message, CancellationToken cancellationToken)
        {
            // The state is read once, so the check and the error message report the same value.
            var origState = _connectionState;
            if (origState != State.Connected)
            {
                throw new InvalidOperationException($"ConnectionId {ConnectionId}: Cannot send messages when the connection is not in the '{nameof(State.Connected)}' state, actual state value {origState}.");
            }

            Log.Info(_logContext, $"ConnectionId {ConnectionId}: Sending {message}");

            await _protocol.Send(message, cancellationToken).ConfigureAwait(false);

            Log.Info(_logContext, $"ConnectionId {ConnectionId}: Sent");
        }

        void OnProtocolErrorOccurred(string errorMessage)
        {
            ProtocolErrorOccurred(this, errorMessage);
        }

        void OnProtocolMessageDelivered(string messageId)
        {
            MessageDelivered(this, messageId);
        }

        /// <summary>
        /// Messages that arrive after a stop or transport loss are logged and dropped rather than
        /// forwarded to subscribers.
        /// </summary>
        async Task OnProtocolMessageReceived(TMessage message)
        {
            if (_connectionState != State.Connected)
            {
                Log.Warn(_logContext,
                    $"ConnectionId {ConnectionId}: Message received, but connection is not connected. Skipping raising '{nameof(MessageReceived)}' event");
                return;
            }

            Log.Info(_logContext, $"ConnectionId {ConnectionId}: Raising '{nameof(MessageReceived)}' event.");
            // Awaited, so the protocol's Received handler completes only after the subscriber's
            // task does.
            await MessageReceived.InvokeAsync(this, message).ConfigureAwait(false);
        }

        void OnProtocolHeartbeatLost()
        {
            Log.Warn(_logContext, $"ConnectionId {ConnectionId}: Protocol heartbeat lost", null);
            HeartbeatLost(this);
        }

        void OnProtocolHeartbeatRestored()
        {
            Log.Info(_logContext, $"ConnectionId {ConnectionId}: Protocol heartbeat restored", null);
            HeartbeatRestored(this);
        }

        void OnTransportReceiving()
        {
            // Any receive activity on the transport is reported to the protocol as a heartbeat.
            _protocol.TriggerReceiveHeartbeat();
        }

        /// <summary>
        /// This handler is async void, so every failure in it must be caught here; the protocol
        /// stop is wrapped for that reason. The state is set and the handlers are detached first,
        /// so subscribers of TransportStopped, raised last, already observe a disconnected
        /// connection.
        /// </summary>
        async void OnTransportStopped(TransportException exception)
        {
            Interlocked.Exchange(ref _connectionState, State.Disconnected);
            Log.Error(_logContext, $"ConnectionId {ConnectionId}: Transport stopped", exception);
            UnsubscribeFromEvents();

            if (_protocol != null)
            {
                try
                {
                    // A non-graceful stop, because the transport underneath is already gone.
                    await _protocol.Stop(false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(_logContext, $"ConnectionId {ConnectionId}: Stopping protocol exception", ex);
                }
            }

            TransportStopped(this, exception);
        }

        /// <summary>
        /// Both helpers tolerate null members, and removing a handler that was never added does
        /// nothing, so this can run after partial starts or more than once.
        /// </summary>
        void UnsubscribeFromEvents()
        {
            UnsubscribeFromTransportEvents();
            UnsubscribeFromProtocolEvents();
        }

        void SubscribeToProtocolEvents()
        {
            // The protocol must exist before handlers can be attached; Start guarantees this by
            // creating it first.
            if (_protocol == null)
            {
                throw new InvalidOperationException($"Connection {ConnectionId}: Protocol not instantiated, can't add listeners");
            }

            _protocol.ErrorOccurred += OnProtocolErrorOccurred;
            _protocol.Delivered += OnProtocolMessageDelivered;
            _protocol.Received += OnProtocolMessageReceived;

            _protocol.HeartbeatLost += OnProtocolHeartbeatLost;
            _protocol.HeartbeatRestored += OnProtocolHeartbeatRestored;
        }

        void SubscribeToTransportEvents()
        {
            // The transport must already exist; StartTransport calls this only after a successful
            // transport start.
            if (_transport == null)
            {
                throw new InvalidOperationException($"Connection {ConnectionId}: Transport not instantiated, can't add listeners");
            }

            _transport.Stopped += OnTransportStopped;
            _transport.Receiving += OnTransportReceiving;
        }

        void UnsubscribeFromTransportEvents()
        {
            if (_transport == null)
            {
                return;
            }
            Log.Info(_logContext, $"ConnectionId {ConnectionId}: Unsubscribing from transport events");

            _transport.Stopped -= OnTransportStopped;
            _transport.Receiving -= OnTransportReceiving;
        }

        void UnsubscribeFromProtocolEvents()
        {
            if (_protocol == null)
            {
                return;
            }
            Log.Info(_logContext, $"ConnectionId {ConnectionId}: Unsubscribing from protocol events");

            _protocol.ErrorOccurred -= OnProtocolErrorOccurred;
            _protocol.Delivered -= OnProtocolMessageDelivered;
            _protocol.Received -= OnProtocolMessageReceived;

            _protocol.HeartbeatLost -= OnProtocolHeartbeatLost;
            _protocol.HeartbeatRestored -= OnProtocolHeartbeatRestored;
        }
    }
}
