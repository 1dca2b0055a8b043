/*
 * Keeps one live NucleusClient connected to an address obtained from a matching service, rebuilds
 * it after failures, and sends each incoming message to the handlers subscribed to its payload
 * type. Public calls (Start, Stop, Pause, Resume, DisposeAsync) and the client's own events both
 * end up in RecreateClient or RemoveClient, which replace or tear down the client while holding
 * _clientLock. The connect loop runs inside that lock, so Pause and RemoveClient cancel the
 * connecting token before they queue for the lock. Received messages are checked and deserialized
 * once per subscription, and may be confirmed back through the current client. Network and proxy
 * settings are kept in fields so that every new client starts with them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Confirmation;
using Messaging.Matching;
using Messaging.Threading.Atomic;
using Messaging.Threading.Lock;
using Messaging.Threading.Synchronization;
using Messaging.Validation;
using Nucleus;
using Nucleus.Authorization;
using Nucleus.Delivery;
using Nucleus.Endpoint;
using Nucleus.Logging;
using Telrania.Serialization;
using Nucleus.Threading.Atomic;
using Nucleus.Utils;
using LogContext = Nucleus.Logging.LogContext;

namespace Messaging
{
    /// <summary>
    /// Clients of this type are reusable after Stop but not after DisposeAsync. State moves only
    /// through SetState, and observers hear of each real change.
    /// </summary>
    public class MessagingClient
    {
        private const string AuthPath = "/auth";

        private static readonly Logger Log = LogManager.GetLogger("MessagingClient");

        private readonly IDtoFormatter _dtoFormatter;
        private readonly IMessagingMatchingApi _matchingApi;
        private readonly string _matchingUrl;
        private readonly GetMatchingParametersCallback _getMatchingParametersCallback;
        private readonly Func<IConnection<Message<string>>> _connectionFactory;
        private readonly MessagingClientSettings _settings;
        private readonly IAuthorizationService _authorizationService;
        private readonly IMessagingClientObserver _messagingClientObserver;
        private readonly IConnectionObserver _connectionObserver;
        private readonly IDeliveryObserver _deliveryObserver;
        private readonly IMessagingConfirmationObserver _confirmationObserver;
        private readonly LogContext _logContext;

        /// <summary>
        /// Set once by DisposeAsync and never cleared; RecreateClient reads it inside the lock so
        /// that a queued restart does nothing after dispose.
        /// </summary>
        private readonly AtomicBoolean _disposed = new AtomicBoolean(false);
        /// <summary>
        /// True between Pause and the next Resume, Start or Stop; it is set before the lock is
        /// taken, so queued lock sections recheck it to see which call came last.
        /// </summary>
        private volatile AtomicBoolean _paused = new AtomicBoolean(false);
        /// <summary>
        /// Starts as Created, so the SetState call in the constructor changes nothing and raises no
        /// StateChanged.
        /// </summary>
        private readonly AtomicEnum<MessagingClientState> _state = new AtomicEnum<MessagingClientState>(MessagingClientState.Created);

        /// <summary>
        /// Remembered so that each new client is created with the last reported value, and read by
        /// ReconnectStrategy to decide whether to retry.
        /// </summary>
        private volatile bool _isNetworkAvailable = true;

        /// <summary>
        /// Serialises every change to _client and every use of it that must not overlap a client
        /// replacement; RecreateClient can run inside another section of this lock (from Resume),
        /// which needs the lock to allow reentry.
        /// </summary>
        private readonly ReentrantAsyncLock _clientLock = new ReentrantAsyncLock();
        /// <summary>
        /// Its token, linked into RecreateClient's loop, is cancelled by Pause and RemoveClient to
        /// end a pending connect so that the lock is released.
        /// </summary>
        private CancellationTokenSource? _connectingCancellationTokenSource = null;
        /// <summary>
        /// Token source for the pause or resume call in progress; DisposeAsync cancels it.
        /// </summary>
        private CancellationTokenSource? _pauseResumeCancellationTokenSource = null;

        /// <summary>
        /// Last proxy from SetProxy, applied to every client that CreateNucleusClient builds; null
        /// means no proxy is set.
        /// </summary>
        private volatile MessagingProxyConfig? _proxyConfig = null;

        /// <summary>
        /// Assigned only after a successful connect and set back to null by WipeCurrentClient, both
        /// inside _clientLock.
        /// </summary>
        private NucleusClient? _client;

        /// <summary>
        /// Maps payload type to its subscriptions; a type can stay in the map with an empty set
        /// after Unsubscribe, which FilterSubscriptions treats as no subscribers.
        /// </summary>
        private readonly Dictionary<string, HashSet<IMessagingSubscription>> _subscriptions = new Dictionary<string, HashSet<IMessagingSubscription>>();
        private readonly object _subscriptionsSync = new object();

        /// <summary>
        /// Shared by all instances; arrays rented here hold a snapshot of a type's subscriptions
        /// while one message is handled.
        /// </summary>
        private static readonly System.Buffers.ArrayPool<IMessagingSubscription> SubscriptionsArrayPool = System.Buffers.ArrayPool<IMessagingSubscription>.Create();

        /// <summary>
        /// Received messages are passed through this queue rather than handled on the caller's
        /// thread.
        /// </summary>
        private readonly AsyncActionExecutionQueue _asyncActionExecutionQueue = new AsyncActionExecutionQueue();

        /// <summary>
        /// Initialised to an empty handler, so raising it needs no null check; arguments are
        /// payload type and raw payload.
        /// </summary>
        public event Action<string, string> UnsubscribedDtoReceived = (_, _) => { };
        
        public MessagingClient(IDtoFormatter dtoFormatter, IMessagingMatchingApi matchingApi, string matchingUrl, GetMatchingParametersCallback getMatchingParametersCallback, Func<IConnection<Message<string>>> connectionFactory, MessagingClientSettings settings, IAuthorizationService authorizationService, IMessagingClientObserver messagingClientObserver, IConnectionObserver connectionObserver, IDeliveryObserver deliveryObserver, IMessagingConfirmationObserver confirmationObserver, LogContext logContext)
        {
            _dtoFormatter = dtoFormatter;
            _matchingApi = matchingApi;
            _matchingUrl = matchingUrl;
            _getMatchingParametersCallback = getMatchingParametersCallback;
            _connectionFactory = connectionFactory;
            _settings = settings;
            _authorizationService = authorizationService;
            _messagingClientObserver = messagingClientObserver;
            _connectionObserver = connectionObserver;
            _deliveryObserver = deliveryObserver;
            _confirmationObserver = confirmationObserver;
            _logContext = logContext;

            // No StateChanged is raised here, because _state already holds Created.
            SetState(MessagingClientState.Created);
        }
        
        /// <summary>
        /// Queries if client is in connected state.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsConnected()
        {
            ThrowIfDisposed();
            // Reads _client under the lock, so the answer waits for any replacement or connect
            // loop in progress; with no client it returns false.
            return await _clientLock.Execute(() => _client?.IsConnected ?? false).ConfigureAwait(false);
        }

        /// <summary>
        /// DisposeAsync this client.
        /// DisposeAsync brings client into disposed state and gracefully disconnects from the server.
        /// To be able to use client object again, utilize Stop method instead.
        /// </summary>
        /// <returns></returns>
        public async Task DisposeAsync()
        {
            Log.Debug(_logContext, "Execute DisposeAsync");
            // A second dispose only logs and returns, so it does not throw.
            if (_disposed.Exchange(true))
            {
                Log.Warn(_logContext, "Try to dispose already disposed object DisposeAsync");
                return;
            }

            // Stops a pause or resume already running on the client so that the removal below does
            // not wait on it.
            _pauseResumeCancellationTokenSource?.Cancel();

            // Reports subscriptions still registered at dispose time to the observer; it does not
            // remove them.
            CheckUnsubscribed();
            
#pragma warning disable CA1031
            try
            {
                // RemoveClient cancels any connect loop and then tears down the client under the
                // lock; cancellation here is expected and is not logged.
                await RemoveClient().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (e is not OperationCanceledException)
                {
                    Log.Warn(_logContext, "Error on connection stop", e);
                }
            }
#pragma warning restore CA1031

            // These are disposed only after RemoveClient has finished with them; a later Pause,
            // Resume, Start or Stop throws ObjectDisposedException before touching them.
            _connectingCancellationTokenSource?.Dispose();
            _pauseResumeCancellationTokenSource?.Dispose();
            _clientLock.Dispose();
            Log.Debug(_logContext, "DisposeAsync has been executed");
        }

        public async Task Pause()
        {
            ThrowIfDisposed();

            // Exchange returns the old value, so only the call that moves the flag from false to
            // true goes on.
            if (_paused.Exchange(true))
            {
                Log.Debug(_logContext, $"Pause skipped, because already paused");
                return;
            }

            // Ends a connect loop that would otherwise keep _clientLock and delay this pause until
            // a connect succeeded.
            _connectingCancellationTokenSource?.Cancel();
            // A fresh token source is used for this pause; the token is captured now so that a
            // later Resume renewing the field does not change it.
            var currentPauseResumeCts = ConcurrencyHelpers.RenewCancellationTokenSource(ref _pauseResumeCancellationTokenSource);

            Log.Debug(_logContext, "Schedule pause execution");
            await _clientLock.Execute(async () =>
                                      {
                                          Log.Debug(_logContext, "Lock on Pause");

                                          // A Resume that ran after this call set the flag but
                                          // before it got the lock has cleared the flag again; the
                                          // later call wins and this pause is dropped.
                                          if (_paused.GetValue() == false)
                                          {
                                              Log.Debug(_logContext, "Pause skipped because of resume");
                                              return;
                                          }

                                          // No client exists while the connect loop was cancelled
                                          // before it succeeded, so there is nothing to pause.
                                          var client = _client;
                                          if (client == null)
                                          {
                                              Log.Debug(_logContext, "Skip pause because current nucleus client is null");
                                              return;
                                          }

                                          Log.Debug(_logContext, "Execute pause on current nucleus client");
                                          try
                                          {
                                              // Failure is only logged: the flag stays true, and
                                              // the next Resume tries client.Resume and recreates
                                              // the client if that fails.
                                              await client.Pause(currentPauseResumeCts.Token).ConfigureAwait(false);
                                          }
                                          catch (Exception e)
                                          {
                                              Log.Warn(_logContext, "Got exception on nucleus client pause. Consider client as paused", e);
                                          }
                                      }).ConfigureAwait(false);
        }

        public async Task Resume()
        {
            ThrowIfDisposed();

            // Exchange returning false means the client was not paused, so there is nothing to
            // undo.
            if (_paused.Exchange(false) == false)
            {
                Log.Debug(_logContext, $"Skip resume because already resumed");
                return;
            }

            var token = ConcurrencyHelpers.RenewCancellationTokenSource(ref _pauseResumeCancellationTokenSource).Token;

            Log.Debug(_logContext, "Schedule resume execution");
            await _clientLock.Execute(async () =>
                                      {
                                          Log.Debug(_logContext, "Lock on Resume");

                                          // A Pause issued after this call has set the flag again,
                                          // so this resume is dropped.
                                          if (_paused.GetValue() == true)
                                          {
                                              Log.Debug(_logContext, "Resume skipped because of pause");
                                              return;
                                          }

                                          var client = _client;
                                          if (client == null)
                                          {
                                              Log.Debug(_logContext, "Execute resume via new client creation");
                                              // Happens when a pause cancelled the connect loop
                                              // before any client was assigned; connecting from
                                              // scratch is the only way to resume.
                                              await RecreateClient(token).ConfigureAwait(false);
                                              return;
                                          }

                                          try
                                          {
                                              Log.Debug(_logContext, "Execute resume on current client");
                                              await client.Resume(token).ConfigureAwait(false);
                                          }
                                          catch (Exception e)
                                          {
                                              // handle possible exception on resume
                                              Log.Warn(_logContext, "Exception on nucleus resume. Recreate client", e);
                                              // The observer hears of the failed resume before the
                                              // client is replaced with a new connection.
                                              _messagingClientObserver.ResumeFailed();
                                              await RecreateClient(token).ConfigureAwait(false);
                                          }
                                      }).ConfigureAwait(false);
        }

        /// <summary>
        /// Notify messaging client if the current network state of the device.
        /// Client will handle retry mechanism on connection establishment with taking this into account. On the network state "unavailable", client won't try
        /// to reconnect, until the network available state.
        /// Multiple notification can be skipped. In particular, if isNetworkAvailable is false, connection attempts will  be skipped, until true requested.
        /// </summary>
        /// <param name="isNetworkAvailable"></param>
        public void SetNetworkAvailable(bool isNetworkAvailable)
        {
            // Unlike the lifecycle methods, a call after dispose is logged and ignored instead of
            // throwing.
            if (_disposed.GetValue())
            {
                Log.Warn(_logContext, $"Try to call method on already disposed object {nameof(SetNetworkAvailable)}");
                return;
            }

            // Stored first so that a client built later by CreateNucleusClient gets the new value
            // even if no client exists now.
            _isNetworkAvailable = isNetworkAvailable;

            // Applied to the current client without the lock; a client replaced meanwhile gets the
            // stored value on creation.
            ChangeNucleusStateLockFree(client => { client.SetNetworkAvailable(isNetworkAvailable); });
        }

        /// <summary>
        /// Set up a proxy configuration to use
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public void SetProxy(string host, int port)
        {
            if (_disposed.GetValue())
            {
                Log.Warn(_logContext, $"Try to call method on already disposed object {nameof(SetProxy)}");
                return;
            }

            // Stored for later clients; SetProxy is the only way to change it, and no method here
            // sets it back to null.
            _proxyConfig = new MessagingProxyConfig(host, port);

            ChangeNucleusStateLockFree(c => { c.SetProxy(host, port); });
        }

        /// <summary>
        /// Runs a callback on the current client without waiting for _clientLock, so it returns at
        /// once even during a connect loop; exceptions from the callback are logged, not thrown.
        /// </summary>
        private void ChangeNucleusStateLockFree(Action<NucleusClient> nucleusStateChangeCallback)
        {
            // Reading the field once keeps the null check and the call on the same object if
            // another thread sets _client to null in between.
            var client = _client;
            if (client == null)
            {
                return;
            }

            try
            {
                nucleusStateChangeCallback(client);
            }
#pragma warning disable CA1031
            catch (Exception e)
            {
                Log.Warn(_logContext, "Unexpected exception", e);
            }
#pragma warning restore CA1031
        }

        public async Task Start()
        {
            ThrowIfDisposed();
            // Clears any pause first, because RecreateClient skips its work while paused.
            _paused.Exchange(false);
            // With CancellationToken.None the connect loop ends only through the connecting token
            // cancelled by Pause, Stop or DisposeAsync.
            await RecreateClient(CancellationToken.None).ConfigureAwait(false);
        }

        public async Task Stop()
        {
            ThrowIfDisposed();
            // Clears the pause flag so that a later Start or Resume is not skipped.
            _paused.Exchange(false);
            await RemoveClient().ConfigureAwait(false);
        }

        /// <summary>
        /// Restart client asynchronously.
        /// If client is removed, it will be connected again.
        /// </summary>
        private async void Restart()
        {
            // Called from client event handlers without awaiting, so every exception is caught and
            // logged here; cancellation and dispose are expected and only logged at debug level.
            try
            {
                await RecreateClient(CancellationToken.None).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Debug(_logContext, "Restart has been cancelled");
            }
            catch (ObjectDisposedException)
            {
                Log.Debug(_logContext, "Restart has been skipped because client is disposed");
            }
#pragma warning disable CA1031
            catch (Exception e)
#pragma warning restore CA1031
            {
                Log.Error(_logContext, "Exception on Restart", e);
            }
        }

        /// <summary>
        /// Runs inside _clientLock from RecreateClient and returns only after a connect succeeds or
        /// the token is cancelled; cancellation returns normally, leaving _client null.
        /// </summary>
        private async Task TryConnectUntilSuccess(CancellationToken cancellationToken)
        {
            while (true)
            {
                Log.Info(_logContext, "Connecting...");
                // Each attempt reports Connecting, and each failure reports Disconnected, so
                // observers see the pair once per try.
                SetState(MessagingClientState.Connecting);

                try
                {
                    // The new client is stored only after Connect finishes, so _client is never a
                    // half-connected instance.
                    var client = await GetConnectedClient(cancellationToken).ConfigureAwait(false);
                    _client = client;

                    Log.Info(_logContext, "Connected");
                    SetState(MessagingClientState.Connected);

                    return;
                }
#pragma warning disable CA1031
                catch (Exception e)
                {
                    Log.Warn(_logContext, "Failed to connect. Retrying...", e);
                    // Cancellation thrown by GetConnectedClient also lands here: it is reported as
                    // a failed connect, then the delay below throws at once on the cancelled token
                    // and the loop ends.
                    SetState(MessagingClientState.Disconnected);

                    // The observer hears every failed attempt, including the one ended by
                    // cancellation.
                    _messagingClientObserver.ConnectFailed(e);
                }
#pragma warning restore CA1031

                try
                {
                    Log.Info(_logContext, $"Retrying connect in {_settings.ReconnectRetryDelay.TotalMilliseconds}ms.");
                    // Example: with a retry delay of 5000 ms, attempts start about 5 seconds apart
                    // until one succeeds or the token is cancelled.
                    await Task.Delay(_settings.ReconnectRetryDelay, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // noop, while check will stop the cycle. 
                }

                // Checked only after the delay, so a cancellation always ends the loop after at
                // most one more failure report.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Fetches matching parameters, asks the matching service for an address, token and
        /// destination, then builds and connects a new client; protected and virtual, so a subclass
        /// can replace how a connected client is obtained.
        /// </summary>
        protected virtual async Task<NucleusClient> GetConnectedClient(CancellationToken cancellationToken)
        {
            // 1. Call matching service
            var matchingParameters = await ExecuteConnectStep(() => _getMatchingParametersCallback.Invoke(cancellationToken), "matching parameters retrieving");

            // ExecuteConnectStep wraps any failure apart from cancellation in
            // MessagingMatchingException, naming the step that failed.
            var matchResponse = await ExecuteConnectStep(() => _matchingApi.MatchAsync(_matchingUrl, matchingParameters, cancellationToken), "match request");

            // 2. Create and connect a new client
            var connectionEndpoint = new DefaultConnectionEndpoint(matchResponse.address, matchResponse.token, null, matchResponse.destination, AuthPath, null)
                .WithClientInfo(_settings.ClientInfo)
                .WithExtraParams(new Dictionary<string, string>{{"protocol-version", "2"}});

            // The client already has its network state, proxy and event handlers before Connect is
            // called.
            var nucleusClient = CreateNucleusClient();

            try
            {
                await nucleusClient
                    .Connect(connectionEndpoint, cancellationToken)
                    .ConfigureAwait(false);
            }
#pragma warning disable CA1031
            catch (Exception e)
#pragma warning restore CA1031
            {
                // A client that failed to connect is torn down right away, so its events no longer
                // reach this object and it is never stored in _client.
                await TeardownClient(nucleusClient).ConfigureAwait(false);
                SetState(MessagingClientState.Disconnected);

                // Rethrows the original exception with its stack trace, so TryConnectUntilSuccess
                // logs and reports the real cause.
                ExceptionDispatchInfo.Capture(e).Throw();
            }

            return nucleusClient;
        }

        /// <summary>
        /// Builds a client that uses this object's ReconnectStrategy for its reconnect attempts;
        /// protected and virtual, so a subclass can supply another client.
        /// </summary>
        protected virtual NucleusClient CreateNucleusClient()
        {
            var client = new NucleusClient(_connectionFactory, _settings, _authorizationService, _connectionObserver, _deliveryObserver, _logContext)
            {
                ReconnectStrategy = ReconnectStrategy
            };
            // Network state and proxy are copied from the fields so that settings made while no
            // client existed are not lost.
            client.SetNetworkAvailable(_isNetworkAvailable);

            var proxyConfig = _proxyConfig;
            if (proxyConfig != null)
            {
                client.SetProxy(proxyConfig.Host, proxyConfig.Port);
            }

            // Handlers are attached before the client connects, so events raised during Connect
            // are already seen.
            SubscribeToClientEvents(client);

            return client;
        }

        /// <summary>
        /// Detaches handlers first, so events raised while the client is being disposed do not
        /// change state or trigger Restart.
        /// </summary>
        private async Task TeardownClient(NucleusClient client)
        {
            UnsubscribeFromClientEvents(client);
            await DisposeClientSafe(client).ConfigureAwait(false);

            // Tells the confirmation observer that this client is gone; the false argument is
            // passed as given.
            _confirmationObserver.Flush(false);
        }

        /// <summary>
        /// Dispose errors are logged and swallowed, so a failing client never stops its own
        /// replacement.
        /// </summary>
        private async Task DisposeClientSafe(NucleusClient client)
        {
#pragma warning disable CA1031
            try
            {
                await client.DisposeAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Warn(_logContext, $"Exception on {nameof(DisposeClientSafe)}: {e}");
            }
#pragma warning restore CA1031
        }

        private void ThrowIfDisposed()
        {
            if (_disposed.GetValue())
                throw new ObjectDisposedException(nameof(MessagingClient));
        }

        /// <summary>
        /// Exchange sets the new state and returns the old one in one step, so among callers racing
        /// to the same state only one sees a change.
        /// </summary>
        private void SetState(MessagingClientState state)
        {
            var oldState = _state.Exchange(state);
            // Setting the state it already holds raises nothing; for example, Disconnected
            // followed by Disconnected gives one notification.
            if (oldState != state)
            {
                _messagingClientObserver.StateChanged(oldState, state);
            }
        }

        /// <summary>
        /// Every handler added here is removed in UnsubscribeFromClientEvents, and the two lists
        /// must be kept the same.
        /// </summary>
        private void SubscribeToClientEvents(NucleusClient client)
        {
            client.Connected += OnClientOnConnected;
            client.ConnectionInterrupted += OnClientOnConnectionInterrupted;
            client.Reconnecting += OnClientOnReconnecting;
            client.Reconnected += OnClientOnReconnected;
            client.ReconnectFailed += OnClientOnReconnectFailed;
            client.ErrorOccurred += OnClientOnErrorOccurred;
            client.GracefullyDisconnected += OnClientOnGracefullyDisconnected;
            client.HeartbeatLost += OnClientOnHeartbeatLost;
            client.HeartbeatRestored += OnClientOnHeartbeatRestored;
            client.Disconnected += OnClientOnDisconnected;
            client.Delivered += OnClientOnDelivered;
            client.Received += OnClientOnReceived;
            client.Paused += OnClientPaused;
        }

        private void UnsubscribeFromClientEvents(NucleusClient client)
        {
            client.Connected -= OnClientOnConnected;
            client.ConnectionInterrupted -= OnClientOnConnectionInterrupted;
            client.Reconnecting -= OnClientOnReconnecting;
            client.Reconnected -= OnClientOnReconnected;
            client.ReconnectFailed -= OnClientOnReconnectFailed;
            client.ErrorOccurred -= OnClientOnErrorOccurred;
            client.GracefullyDisconnected -= OnClientOnGracefullyDisconnected;
            client.HeartbeatLost -= OnClientOnHeartbeatLost;
            client.HeartbeatRestored -= OnClientOnHeartbeatRestored;
            client.Disconnected -= OnClientOnDisconnected;
            client.Delivered -= OnClientOnDelivered;
            client.Received -= OnClientOnReceived;
            client.Paused -= OnClientPaused;
        }

        /// <summary>
        /// These handlers mostly map client events to a MessagingClientState and forward them to
        /// the observer.
        /// </summary>
        private void OnClientPaused()
        {
            SetState(MessagingClientState.Paused);
            _messagingClientObserver.Paused();
        }

        private void OnClientOnConnected(string destination)
        {
            _messagingClientObserver.Connected(destination);
        }

        private void OnClientOnConnectionInterrupted()
        {
            SetState(MessagingClientState.ConnectionInterrupted);

            _messagingClientObserver.ConnectionInterrupted();
        }

        private void OnClientOnReconnecting()
        {
            SetState(MessagingClientState.Reconnecting);

            _messagingClientObserver.Reconnecting();
        }

        private void OnClientOnReconnected()
        {
            SetState(MessagingClientState.Reconnected);

            _messagingClientObserver.Reconnected();
        }

        /// <summary>
        /// Cancellation means the reconnect was stopped on purpose, so no restart follows; any
        /// other reason rebuilds the client from the matching step.
        /// </summary>
        private void OnClientOnReconnectFailed(Exception ex)
        {
            SetState(MessagingClientState.Disconnected);

            _messagingClientObserver.ReconnectFailed(ex);

            // The state change and observer call above happen for cancellation too; only the
            // restart is skipped.
            if (ex is OperationCanceledException)
            {
                Log.Debug(_logContext, "Client reconnect was cancelled");
                return;
            }

            Log.Debug(_logContext, "Restart on client reconnect failed", ex);
            Restart();
        }

        /// <summary>
        /// Any client error ends in a full restart, which RecreateClient skips while paused or
        /// disposed.
        /// </summary>
        private void OnClientOnErrorOccurred(Exception ex)
        {
            SetState(MessagingClientState.Disconnected);

            _messagingClientObserver.ErrorOccurred(ex);

            Log.Debug(_logContext, $"Restart on client error occured", ex);
            Restart();
        }

        /// <summary>
        /// A graceful disconnect from the server also leads to a restart rather than leaving the
        /// client idle.
        /// </summary>
        private void OnClientOnGracefullyDisconnected()
        {
            SetState(MessagingClientState.Disconnected);

            _messagingClientObserver.GracefullyDisconnected();

            Log.Debug(_logContext, $"Restart on client client gracefully disconnected", null);
            Restart();
        }

        private void OnClientOnHeartbeatLost()
        {
            _messagingClientObserver.HeartbeatLost();
        }

        private void OnClientOnHeartbeatRestored()
        {
            _messagingClientObserver.HeartbeatRestored();
        }

        private void OnClientOnDisconnected()
        {
            _messagingClientObserver.Disconnected();
        }

        private void OnClientOnDelivered(string messageId)
        {
            _messagingClientObserver.Delivered(messageId);
        }

        /// <summary>
        /// Returns the task from the queue rather than handling the message inline.
        /// </summary>
        protected Task OnClientOnReceived(Message<string> message)
        {
            return _asyncActionExecutionQueue.AddAsyncAction(() => OnClientOnReceivedInternal(message));
        }

        /// <summary>
        /// Validates the envelope, finds the subscriptions for its payload type, registers it for
        /// confirmation if required, then deserializes and calls each handler in turn.
        /// </summary>
        private async Task OnClientOnReceivedInternal(Message<string> message)
        {
            // A message failing transport validation is reported with its errors and goes no
            // further.
            if (!TransportMessageValidator.Validate(message, out var validationErrors))
            {
                _messagingClientObserver.MessageEnvelopeValidationOnReceiveFailed(message.Payload, validationErrors);
                return;
            }

            var messageData = MessageData.FromMessage(message);

            // A missing payload type or payload cannot be routed or deserialized, so it is
            // reported and dropped.
            if (string.IsNullOrEmpty(messageData.PayloadType) || string.IsNullOrEmpty(messageData.Payload))
            {
                _messagingClientObserver.InvalidMessageEnvelopeDataReceived(messageData.PayloadType, messageData.Payload);
                return;
            }

            var (subscriptions, subscriptionsLength) = FilterSubscriptions(messageData);

            // Null means no subscriptions for this payload type, or only an empty set; the raw
            // message goes to UnsubscribedDtoReceived and no array was rented.
            if (subscriptions == null)
            {
                UnsubscribedDtoReceived(messageData.PayloadType, messageData.Payload);
                return;
            }

            // The message is registered once, before any handler runs, so a handler's confirm call
            // always follows the registration.
            if (messageData.RequireConfirmation)
            {
                _confirmationObserver.MessageReceived(messageData.Id);
            }

            try
            {
                // The loop stops at subscriptionsLength, not the array length, because a rented
                // array can be longer; for example, Rent(3) may return an array of 4 or more whose
                // extra slots hold old entries.
                for (int subscriptionIndex = 0; subscriptionIndex < subscriptionsLength; subscriptionIndex++)
                {
                    var subscription = subscriptions[subscriptionIndex];
                    object dto;
                    try
                    {
                        // Each subscription may expect its own DTO type, so the payload is
                        // deserialized again for each one, on the thread pool.
                        dto = await Task.Run(() => _dtoFormatter.Deserialize(subscription.DtoType, messageData.Payload)).ConfigureAwait(false);
                    }
                    catch (DtoFormatterException e)
                    {
                        _messagingClientObserver.DeserializationOnReceiveFailed(subscription.Type, subscription.DtoType, messageData.Payload, e);
                        continue;
                    }
#pragma warning disable CA1031
                    // A DTO that fails to deserialize for one subscription is reported and
                    // skipped, and the others still run.
                    try
                    {
                        // The confirm callback is passed only when the message requires
                        // confirmation; otherwise the handler gets null.
                        subscription.Handle(dto, messageData.RequireConfirmation
                            ? async () =>
                              {
                                  // All subscriptions of one message share messageData, so after
                                  // the first confirm call later ones return without sending.
                                  if (messageData.ConfirmationActivated)
                                      return;

                                  messageData.ConfirmationActivated = true;
                                  await ConfirmMessage(messageData);
                              }
                            : null);
                    }
                    catch (Exception e)
                    {
                        _messagingClientObserver.SubscriptionHandlerFailed(e);
                    }
#pragma warning restore CA1031
                }
            }
            finally
            {
                // The array is returned even if a handler or observer throws, keeping the pool
                // from losing it.
                SubscriptionsArrayPool.Return(subscriptions);
            }

            return;

            (IMessagingSubscription[]?, int) FilterSubscriptions(MessageData data)
            {
                // Copies the set into a rented array under the lock, so handlers run outside it
                // and Subscribe or Unsubscribe during handling cannot change the loop.
                int length = 0;
                IMessagingSubscription[]? rentedSubscriptions = null;
                lock (_subscriptionsSync)
                {
                    // A set with Count 0, left after Unsubscribe, is treated the same as no set.
                    if (_subscriptions.TryGetValue(data.PayloadType, out var subscriptions) && subscriptions.Count > 0)
                    {
                        length = subscriptions.Count;
                        // It is safe to manage subscriptions reference here, because _subscriptionsSync is used then.
                        rentedSubscriptions = SubscriptionsArrayPool.Rent(length);
                        subscriptions.CopyTo(rentedSubscriptions);
                    }
                }

                return (rentedSubscriptions, length);
            }
        }

        /// <summary>
        /// Serializes a ConfirmationDto with the message id and payload type and sends it as an
        /// explicit-confirmation message; any failure goes to the observer, never to the handler
        /// that called confirm.
        /// </summary>
        private async Task ConfirmMessage(MessageData messageData)
        {
            try
            {
                var confirmation = new ConfirmationDto(messageData.Id, messageData.PayloadType);
                var payload = _dtoFormatter.Serialize(confirmation);

#pragma warning disable CA1062
                // The message-type header lets the receiver tell this confirmation apart from a
                // normal payload.
                var confirmationMessage = new Message<string>(payload, new Dictionary<string, string>
                {
                    ["message-type"] = "explicit-confirmation"
                });
#pragma warning restore CA1062

                // Sent under the lock, so the send never overlaps a client replacement and waits
                // behind any connect loop in progress.
                await _clientLock.Execute(async () =>
                                          {
                                              Log.Debug(_logContext, "Lock on Confirm message");
                                              // The observer hears of the confirmation only after
                                              // Send completes.
                                              await _client.Send(confirmationMessage, CancellationToken.None);
                                              _confirmationObserver.MessageConfirmed(messageData.Id);
                                          }).ConfigureAwait(false);
            }
#pragma warning disable CA1031
            catch (Exception e)
#pragma warning restore CA1031
            {
                _messagingClientObserver.ConfirmationHandlerFailed(e);
            }
        }

        /// <summary>
        /// Must be called inside _clientLock; both callers do. With no client it returns at once,
        /// and no Disconnecting or Disconnected is reported.
        /// </summary>
        private async Task WipeCurrentClient()
        {
            if (_client == null)
                return;

            SetState(MessagingClientState.Disconnecting);

            // Teardown runs before the field is cleared, so the client stays in _client until its
            // handlers are detached and it is disposed.
            await TeardownClient(_client).ConfigureAwait(false);
            _client = null;

            SetState(MessagingClientState.Disconnected);
        }

        /// <summary>
        /// Cancels the connecting token before waiting for the lock, since a running connect loop
        /// holds the lock until it succeeds or is cancelled.
        /// </summary>
        private async Task RemoveClient()
        {
            _connectingCancellationTokenSource?.Cancel();

            // ReSharper disable once MethodSupportsCancellation
            await _clientLock.Execute(async () =>
                                      {
                                          Log.Debug(_logContext, "Lock on RemoveClient");
                                          // ReSharper disable once MethodSupportsCancellation
                                          await WipeCurrentClient().ConfigureAwait(false);
                                      }).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the current client with a newly connected one under the lock, doing nothing if
        /// the client is paused or disposed when the lock is acquired.
        /// </summary>
        private async Task RecreateClient(CancellationToken cancellationToken)
        {
            // The connecting token is taken before the lock; a Pause or RemoveClient that starts
            // while this call waits for the lock cancels it and ends the loop early.
            var cts = ConcurrencyHelpers.RenewCancellationTokenSource(ref _connectingCancellationTokenSource);
            // The loop stops when either the connecting token or the caller's token is cancelled.
            using var compositeCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);
            // ReSharper disable once MethodSupportsCancellation
            await _clientLock.Execute(async () =>
                                      {
                                          Log.Debug(_logContext, "Lock on Recreate client");

                                          // Checked inside the lock because a Pause may have
                                          // arrived while this call was waiting; for example,
                                          // Restart from an error event is skipped after Pause.
                                          if (_paused.GetValue())
                                          {
                                              Log.Debug(_logContext, "Restart has been skipped because of paused state");
                                              return;
                                          }

                                          if (_disposed.GetValue())
                                          {
                                              Log.Debug(_logContext, "Restart has been skipped because of disposal client");
                                              return;
                                          }

                                          // The old client is torn down before any new connect, so
                                          // two clients never coexist in _client.
                                          await WipeCurrentClient().ConfigureAwait(false);

                                          await TryConnectUntilSuccess(compositeCts.Token).ConfigureAwait(false);
                                      }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reconnect policy passed to every NucleusClient: it runs the routine until it succeeds,
        /// passes cancellation and authorization failures straight out, and retries other failures
        /// after the configured delay.
        /// </summary>
        private async Task<T> ReconnectStrategy<T>(Func<CancellationToken, Task<T>> reconnectRoutine, CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    var result = await reconnectRoutine(cancellationToken).ConfigureAwait(false);
                    return result;
                }
                catch (OperationCanceledException)
                {
                    // propagate cancel
                    throw;
                }
                catch (UnauthorizedAccessException)
                {
                    // propagate
                    throw;
                }
                catch (AuthorizationRetriesFailedException)
                {
                    // propagate
                    throw;
                }
                catch (AuthorizationUnsuccessStatusCodeException)
                {
                    // propagate
                    throw;
                }
#pragma warning disable CA1031
                catch (Exception e)
                {
                    Log.Error(_logContext, "Reconnect failed", e);

                    // Example: if the network is reported available and
                    // ReconnectRetryOnlyWhenNoInternet is true, the first failure is rethrown; if
                    // the network is unavailable, or that setting is false, the routine is
                    // retried.
                    if (_isNetworkAvailable && _settings.ReconnectRetryOnlyWhenNoInternet)
                    {
                        Log.Info(_logContext, $"No retry reconnect condition met.");
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }

                    Log.Info(_logContext, $"Retrying reconnect after {_settings.ReconnectRetryDelay.TotalMilliseconds}ms.");
                    // Cancellation during this delay throws OperationCanceledException out of the
                    // strategy, ending the retries.
                    await Task.Delay(_settings.ReconnectRetryDelay, cancellationToken).ConfigureAwait(false);
                }
#pragma warning restore CA1031
            }
        }

        /// <summary>
        /// Runs one connect step; cancellation passes through unchanged so callers can tell a stop
        /// from a failure.
        /// </summary>
        private static async Task<T> ExecuteConnectStep<T>(Func<Task<T>> connectStep, string stepName)
        {
            try
            {
                return await connectStep().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
#pragma warning disable CA1031
            catch (Exception e)
#pragma warning restore CA1031
            {
                // The step name goes into the message, and the original exception is kept as the
                // inner exception.
                throw new MessagingMatchingException("Failed to execute " + stepName, null, null, e);
            }
        }

        #region Subscriptions

        /// <summary>
        /// Registers a handler for one payload type and returns a token holding this client and the
        /// subscription, for later removal.
        /// </summary>
        public MessagingSubscriptionToken Subscribe<TDto>(string type, Action<TDto, Action?> handler)
        {
            var subscription = new MessagingSubscription<TDto>(type, handler);
            lock (_subscriptionsSync)
            {
                // The set for a type is created on its first subscription and kept afterwards,
                // even when it becomes empty.
                if (!_subscriptions.TryGetValue(type, out var subscriptions))
                {
                    subscriptions = new HashSet<IMessagingSubscription>();
                    _subscriptions[type] = subscriptions;
                }

                // Each call creates a new subscription object, so subscribing the same handler
                // twice gives two entries, and the handler runs twice per message.
                subscriptions.Add(subscription);
            }

            return new MessagingSubscriptionToken(this, subscription);
        }

        /// <summary>
        /// An unknown payload type or a subscription not in the set is ignored; the type's set is
        /// left in the map even when empty.
        /// </summary>
        public void Unsubscribe(IMessagingSubscription subscription)
        {
            lock (_subscriptionsSync)
            {
                if (_subscriptions.TryGetValue(subscription.Type, out var subscriptions))
                {
                    if (subscriptions.Count > 0)
                        subscriptions.Remove(subscription);
                }
            }
        }

        /// <summary>
        /// Removes every type and set at once; messages arriving afterwards go to
        /// UnsubscribedDtoReceived.
        /// </summary>
        public void UnsubscribeAll()
        {
            lock (_subscriptionsSync)
            {
                _subscriptions.Clear();
            }
        }

        /// <summary>
        /// Collects every subscription still registered under the lock, then calls the observer
        /// outside it; nothing is reported when no set holds any.
        /// </summary>
        private void CheckUnsubscribed()
        {
            List<IMessagingSubscription>? subscriptions = null;

            lock (_subscriptionsSync)
            {
                foreach (var pair in _subscriptions)
                {
                    if (pair.Value.Count > 0)
                    {
                        subscriptions ??= new List<IMessagingSubscription>();
                        subscriptions.AddRange(pair.Value);
                    }
                }
            }

            // The list stays null when every set is empty, so the observer is never called with an
            // empty list.
            if (subscriptions != null)
            {
                _messagingClientObserver.UnsubscribedSubscriptionsOnDispose(subscriptions);
            }
        }

        #endregion
    }
}
