/*
 * Drives one session through the ClientState value in _state: Connect moves Initial to Connecting
 * and then to Connected or ConnectAttemptFailed, while Disconnect, protocol errors, clean server
 * closes and failed reconnects end in Disconnected. Connect and Disconnect claim their transitions
 * through Interlocked, so only one caller of each proceeds. StartConnection builds a new
 * connection per attempt, serialized by a semaphore, subscribing to its events before starting it
 * and unsubscribing when it fails or is stopped. MessageSender reaches the live connection only
 * through GetConnection and is started, suspended and resumed around connects, pauses and
 * reconnects. Connection events feed back into the client: heartbeat loss and transport errors
 * start Reconnect, and delivery confirmations go to the sender.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Authorization;
using Nucleus.Delivery;
using Nucleus.Endpoint;
using Nucleus.Extensions;
using Nucleus.Logging;
using Nucleus.Protocols;
using Nucleus.Transports;

namespace Nucleus
{
    /// <summary>
    /// One session with a server: authorizes the endpoint, runs a connection over the preferred
    /// transport (falling back when it is not available), sends messages through the delivery
    /// queue and reconnects on the same session when the transport or heartbeat is lost.
    /// </summary>
    public class NucleusClient : INucleusClient<string>
    {
        /// <summary>
        /// Shared by all clients; each line carries the client's own LogContext to tell them apart.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("NucleusClient");

        private readonly Func<IConnection<Message<string>>> _connectionFactory;
        private readonly NucleusClientSettings _settings;
        private readonly IAuthorizationService _authorizationService;
        private readonly IConnectionObserver _connectionObserver;
        private readonly LogContext _logContext;
        private readonly MessageSender<string> _sender;
        /// <summary>
        /// Cancelled only by Disconnect; linked into the connect and resume tokens and passed to
        /// ReconnectStrategy, so disconnecting aborts them all.
        /// </summary>
        private readonly CancellationTokenSource _lifetimeCts = new CancellationTokenSource();
        /// <summary>
        /// Allows one StartConnection at a time, so two attempts cannot both assign _connection.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Volatile and read without locks; changed through Interlocked where a transition must be
        /// claimed by one caller.
        /// </summary>
        private volatile int _state = ClientState.Initial;
        /// <summary>
        /// Set only after a connection has started; swapped to null by StopConnection and by a
        /// clean transport stop.
        /// </summary>
        private volatile IConnection<Message<string>> _connection;
        /// <summary>
        /// Last authorized or prolonged endpoint; ReconnectOnce renews this session instead of
        /// authorizing again.
        /// </summary>
        private IConnectionEndpoint _endpoint;
        private volatile bool _paused;
        private volatile bool _isNetworkAvailable = true;
        private string _proxyHost;
        /// <summary>
        /// A null host with port -1 means no proxy has been set.
        /// </summary>
        private int _proxyPort = -1;

        /// <summary>
        /// Events start with empty handlers so they can be raised without null checks; Received has
        /// no default handler.
        /// </summary>
        public event Action<string> Connected = destination => { };
        public event Action ConnectionInterrupted = () => { };
        public event Action Reconnecting = () => { };
        public event Action Reconnected = () => { };
        public event Action GracefullyDisconnected = () => { };
        public event Action<Exception> ReconnectFailed = e => { };
        public event Action<Exception> ErrorOccurred = e => { };
        public event Action HeartbeatLost = () => { };
        public event Action HeartbeatRestored = () => { };
        public event Action Disconnected = () => { };
        public event Action<string> Delivered = id => { };
        public event Func<Message<string>, Task> Received;
        public event Action Paused = () => { };

        public NucleusClient(Func<IConnection<Message<string>>> connectionFactory, NucleusClientSettings settings,
            IAuthorizationService authorizationService, IConnectionObserver connectionObserver,
            IDeliveryObserver deliveryObserver, LogContext logContext)
        {
            _connectionFactory = connectionFactory;
            _settings = settings;
            _authorizationService = authorizationService;
            _connectionObserver = connectionObserver;
            _logContext = logContext;
            var deliveryManager = DefaultDeliveryManagerFactory.Create<string>(settings.DeliveryStrategyType, deliveryObserver, logContext);
            // The sender gets GetConnection rather than a connection, so it always uses whatever
            // connection is current and fails while none is up.
            _sender = new MessageSender<string>(deliveryManager, GetConnection, deliveryObserver, logContext);
            // A sender failure is reported through ErrorOccurred without changing the client's
            // state.
            _sender.Terminated += OnSenderTerminated;
        }

        /// <summary>
        /// Runs each reconnect attempt; the default makes a single attempt.
        /// </summary>
        public Func<Func<CancellationToken, Task<string>>, CancellationToken, Task<string>> ReconnectStrategy { get; set; } =
            (reconnect, cancellationToken) => reconnect(cancellationToken);

        /// <summary>
        /// During a reconnect the state stays Connected while _connection is null, so the
        /// connection check is what reports false.
        /// </summary>
        public bool IsConnected => _state == ClientState.Connected && (_connection?.IsConnected ?? false);

        /// <summary>
        /// Null until the first connection has started.
        /// </summary>
        public string SessionId => _endpoint?.SessionId;

        public async Task<string> Connect(IConnectionEndpoint endpoint, CancellationToken cancellationToken)
        {
            // Only the first call leaves Initial; any later Connect throws, even after a failed
            // attempt, since ConnectAttemptFailed is never reset.
            if (Interlocked.CompareExchange(ref _state, ClientState.Connecting, ClientState.Initial) != ClientState.Initial)
                throw new InvalidOperationException("The client connects once; create a new client to connect again.");

            // A proxy set before connecting is applied to the endpoint given here.
            if (_proxyHost != null)
                endpoint = endpoint.WithProxy(_proxyHost, _proxyPort);

            try
            {
                // A Disconnect during connect cancels authorization and the transport start
                // through the linked token.
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetimeCts.Token))
                {
                    var authorized = await _authorizationService.Authorize(endpoint, linked.Token).ConfigureAwait(false);
                    await StartConnection(authorized, linked.Token).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // Only from Connecting: if Disconnect has already moved the state on, it is left
                // alone.
                Interlocked.CompareExchange(ref _state, ClientState.ConnectAttemptFailed, ClientState.Connecting);
                throw;
            }

            // Conditional so that a state set meanwhile by Disconnect is not overwritten.
            Interlocked.CompareExchange(ref _state, ClientState.Connected, ClientState.Connecting);
            _sender.Start();
            // _endpoint is the authorized endpoint stored by StartConnection, not the argument.
            Connected(_endpoint.Destination);
            return _endpoint.SessionId;
        }

        public async Task Send(Message<string> message, CancellationToken cancellationToken)
        {
            // Only a disconnecting or disconnected client refuses; in every other state, even
            // before connecting or while paused, the message goes to the sender.
            if (_state == ClientState.Disconnecting || _state == ClientState.Disconnected)
                throw new InvalidOperationException("The client is disconnected.");
            await _sender.Send(message, cancellationToken).ConfigureAwait(false);
        }

        public Task Pause() => Pause(CancellationToken.None);

        /// <summary>
        /// Holds back queued messages and closes the connection; Resume reconnects on the same
        /// session.
        /// </summary>
        public async Task Pause(CancellationToken cancellationToken)
        {
            // Repeated pauses return at once.
            if (_paused)
                return;
            _paused = true;
            _sender.Suspend();
            _sender.HandleConnectionChange();
            // _state is left at Connected so Resume can reconnect; StopConnection unsubscribes
            // first, so the closed connection raises nothing here.
            await StopConnection(graceful: true).ConfigureAwait(false);
            Paused();
        }

        public Task Resume() => Resume(CancellationToken.None);

        public async Task Resume(CancellationToken cancellationToken)
        {
            // Not paused: nothing to resume.
            if (!_paused)
                return;
            // Reported to the observer as a PauseResume reconnect before the attempt is made.
            _connectionObserver.Reconnect(ReconnectReason.PauseResume);
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetimeCts.Token))
            {
                // A single attempt, without ReconnectStrategy; if it throws, _paused stays true
                // and the sender stays suspended, so Resume can be called again.
                await ReconnectOnce(linked.Token).ConfigureAwait(false);
            }
            _paused = false;
            _sender.Resume();
            _sender.Start();
        }

        public async Task Disconnect()
        {
            // Exchange claims the disconnect; a caller that finds it already claimed restores the
            // previous value and returns.
            var previous = Interlocked.Exchange(ref _state, ClientState.Disconnecting);
            if (previous == ClientState.Disconnecting || previous == ClientState.Disconnected)
            {
                _state = previous;
                return;
            }

            // Cancelling first aborts any connect, resume or reconnect still in progress before
            // the sender and the connection are stopped.
            _lifetimeCts.Cancel();
            await _sender.Stop().ConfigureAwait(false);
            await StopConnection(graceful: true).ConfigureAwait(false);
            _state = ClientState.Disconnected;
            Disconnected();
        }

        public async Task DisposeAsync()
        {
            await Disconnect().ConfigureAwait(false);
        }

        public void SetNetworkAvailable(bool isNetworkAvailable)
        {
            Log.Info(_logContext, $"Network available: {isNetworkAvailable}");
            // Read only when a failed reconnect is classified, to report NoNetworkConnection.
            _isNetworkAvailable = isNetworkAvailable;
        }

        /// <summary>
        /// Applies from the next connect or reconnect on.
        /// </summary>
        public void SetProxy(string host, int port)
        {
            _proxyHost = host;
            _proxyPort = port;
            // Also updates the stored endpoint, so the next ReconnectOnce passes the proxied
            // endpoint.
            if (_endpoint != null)
                _endpoint = _endpoint.WithProxy(host, port);
        }

        /// <summary>
        /// Handed to the sender; throws instead of waiting while no live connection exists.
        /// </summary>
        private Task<IConnection<Message<string>>> GetConnection()
        {
            var connection = _connection;
            if (connection == null || !connection.IsConnected)
                throw new InvalidOperationException("Connection is not established");
            return Task.FromResult(connection);
        }

        /// <summary>
        /// Starts a connection on the preferred transport, retrying it as the settings allow, and
        /// on the fallback transport when the preferred one is not available.
        /// </summary>
        private async Task StartConnection(IConnectionEndpoint endpoint, CancellationToken cancellationToken)
        {
            await _connectionLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Every StartConnection begins on the preferred transport, reconnects after an
                // earlier fallback included.
                var transportType = _settings.PreferredTransportType;
                // Trace with TransportConnectRetryCount 3: attempts 1 and 2 retry after a
                // TransportException and attempt 3 rethrows; after a fallback, counting restarts
                // at 1 on the new transport.
                for (var attempt = 1; ; attempt++)
                {
                    // A fresh connection per attempt, subscribed before Start so that events
                    // raised while it starts reach the client.
                    var connection = _connectionFactory();
                    Subscribe(connection);
                    try
                    {
                        await connection.Start(new ConnectionRequest(endpoint, _settings.CompressionSettings, transportType,
                            _settings.PreferredTransferMode, _authorizationService.TransportsSettings), cancellationToken).ConfigureAwait(false);
                        // Stored only on success, so a failed attempt never becomes the current
                        // connection.
                        _connection = connection;
                        _endpoint = endpoint;
                        return;
                    }
                    catch (TransportNotAvailableException e) when (transportType != _settings.FallbackTransportType)
                    {
                        // Fallback happens once: on the fallback transport the filter no longer
                        // matches, and the second filter excludes this exception, so it reaches
                        // the last catch and is rethrown.
                        Unsubscribe(connection);
                        _connectionObserver.ErrorOccurred(ErrorReason.TransportNotAvailable, transportType.ToString(), e);
                        Log.Warn(_logContext, $"Transport {transportType} is not available, falling back to {_settings.FallbackTransportType}", e);
                        transportType = _settings.FallbackTransportType;
                        // Set to 0 so the loop's increment restarts the retry count at 1 for the
                        // fallback transport.
                        attempt = 0;
                    }
                    catch (TransportException e) when (attempt < _settings.TransportConnectRetryCount && !(e is TransportNotAvailableException))
                    {
                        Unsubscribe(connection);
                        Log.Warn(_logContext, $"Connect attempt {attempt} failed, retrying", e);
                        // The delay honours cancellation: a cancelled token ends the loop with an
                        // OperationCanceledException.
                        await Task.Delay(_settings.ConnectRetryDelayMilliseconds, cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // Any other failure, cancellation included, leaves the connection
                        // unsubscribed and propagates.
                        Unsubscribe(connection);
                        throw;
                    }
                }
            }
            finally
            {
                // Released on every exit, success or failure.
                _connectionLock.Release();
            }
        }

        private async Task StopConnection(bool graceful)
        {
            // Exchange lets only one caller take the connection; later callers see null and
            // return.
            var connection = Interlocked.Exchange(ref _connection, null);
            if (connection == null)
                return;
            // Unsubscribed before Stop, so the stop's own TransportStopped does not start a
            // reconnect.
            Unsubscribe(connection);
            try
            {
                await connection.Stop(graceful).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Stop failures are logged and swallowed so that pausing, disconnecting and
                // reconnecting carry on.
                Log.Warn(_logContext, "Stopping connection failed", e);
            }
        }

        /// <summary>
        /// Renews the session and starts a new connection on it.
        /// </summary>
        private async Task<string> ReconnectOnce(CancellationToken cancellationToken)
        {
            // The renewed endpoint replaces _endpoint only once StartConnection succeeds on it.
            var endpoint = await _authorizationService.ProlongSession(_endpoint, cancellationToken).ConfigureAwait(false);
            await StartConnection(endpoint, cancellationToken).ConfigureAwait(false);
            return _endpoint.SessionId;
        }

        /// <summary>
        /// async void because it is started from connection event handlers; failures of the attempt
        /// are caught inside and reported through ReconnectFailed.
        /// </summary>
        private async void Reconnect(ReconnectReason reason, Exception cause)
        {
            // Ignores events while paused, before the first connect has finished and after any
            // terminal state, so only an established session reconnects.
            if (_paused || _state != ClientState.Connected)
                return;

            _sender.HandleConnectionChange();
            // Non-graceful stop of the lost connection; StopConnection returns at once if the
            // connection is already gone.
            await StopConnection(graceful: false).ConfigureAwait(false);
            ConnectionInterrupted();
            _connectionObserver.Reconnect(reason, cause?.Message, cause);
            Reconnecting();
            try
            {
                // The strategy may call ReconnectOnce several times; Disconnect cancelling
                // _lifetimeCts ends it.
                await ReconnectStrategy(ReconnectOnce, _lifetimeCts.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Example: a cancellation after Disconnect gives Disposed, any other cancellation
                // gives Canceled, another error while SetNetworkAvailable(false) is in effect
                // gives NoNetworkConnection, and anything else gives Unknown.
                var errorReason = e is OperationCanceledException
                    ? (_lifetimeCts.IsCancellationRequested ? ReconnectErrorReason.Disposed : ReconnectErrorReason.Canceled)
                    : !_isNetworkAvailable ? ReconnectErrorReason.NoNetworkConnection : ReconnectErrorReason.Unknown;
                _connectionObserver.ReconnectFailed(reason, errorReason, e.Message, e);
                Log.Error(_logContext, "Reconnect failed", e);
                // A failed reconnect ends the session, and Connect cannot be called again on this
                // client.
                _state = ClientState.Disconnected;
                ReconnectFailed(e);
                return;
            }

            // As in Connect, the sender is started only after the connection is up.
            _sender.Start();
            Reconnected();
        }

        private void Subscribe(IConnection<Message<string>> connection)
        {
            connection.MessageReceived += OnMessageReceived;
            connection.MessageDelivered += OnMessageDelivered;
            connection.HeartbeatLost += OnHeartbeatLost;
            connection.HeartbeatRestored += OnHeartbeatRestored;
            connection.ProtocolErrorOccurred += OnProtocolErrorOccurred;
            connection.TransportStopped += OnTransportStopped;
        }

        private void Unsubscribe(IConnection<Message<string>> connection)
        {
            connection.MessageReceived -= OnMessageReceived;
            connection.MessageDelivered -= OnMessageDelivered;
            connection.HeartbeatLost -= OnHeartbeatLost;
            connection.HeartbeatRestored -= OnHeartbeatRestored;
            connection.ProtocolErrorOccurred -= OnProtocolErrorOccurred;
            connection.TransportStopped -= OnTransportStopped;
        }

        private Task OnMessageReceived(IConnection<Message<string>> connection, Message<string> message)
        {
            return Received.InvokeAsync(message);
        }

        private void OnMessageDelivered(IConnection<Message<string>> connection, string messageId)
        {
            // The sender is told first, then handlers get Delivered with the same id.
            _sender.ConfirmDelivery(messageId);
            Delivered(messageId);
        }

        private void OnHeartbeatLost(IConnection<Message<string>> connection)
        {
            HeartbeatLost();
            // HeartbeatLost is raised first and a reconnect then starts; a later HeartbeatRestored
            // does not stop it.
            Reconnect(ReconnectReason.HeartbeatLost, null);
        }

        private void OnHeartbeatRestored(IConnection<Message<string>> connection)
        {
            HeartbeatRestored();
        }

        private void OnProtocolErrorOccurred(IConnection<Message<string>> connection, string error)
        {
            _connectionObserver.ErrorOccurred(ErrorReason.ProtocolErrorOccurred, error);
            // A protocol error ends the session with no reconnect attempt.
            _state = ClientState.Disconnected;
            ErrorOccurred(new ProtocolException(error));
        }

        /// <summary>
        /// A transport stopped without an error means the server closed the session normally.
        /// </summary>
        private void OnTransportStopped(IConnection<Message<string>> connection, TransportException exception)
        {
            // Any non-null exception is a lost transport and leads to a reconnect.
            if (exception == null)
            {
                _sender.HandleConnectionChange();
                // Clears _connection only if it still holds this connection, so a newer one is not
                // dropped.
                Interlocked.CompareExchange(ref _connection, null, connection);
                _state = ClientState.Disconnected;
                GracefullyDisconnected();
                return;
            }

            Reconnect(ReconnectReason.TransportStopped, exception);
        }

        private void OnSenderTerminated(Exception exception)
        {
            // Reported to both the observer and ErrorOccurred; the exception may be null, hence
            // the null-conditional message.
            _connectionObserver.ErrorOccurred(ErrorReason.SenderTerminated, exception?.Message, exception);
            ErrorOccurred(exception);
        }
    }
}
