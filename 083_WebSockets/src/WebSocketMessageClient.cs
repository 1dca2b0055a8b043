/*
 * Client side of a WebSocket connection that sends and receives frames over an IClientWebSocket
 * created by the factory passed to the constructor. ConnectAsync opens the socket under a timeout
 * and then starts a dedicated thread that pumps a private synchronization context, where an
 * incoming loop, an outgoing loop and an optional ping loop run. The public send, ping and pong
 * methods only build frames and put them on a queue; the outgoing loop sends them one at a time
 * and completes each caller's task. A disconnect token stops the outgoing and ping loops when a
 * closing handshake begins, and a close token stops everything once Close has run. _state moves
 * from not connected to connected to closed, so ConnectionClosed fires at most once, and Dispose
 * closes, waits for the loops, then releases the queue, socket and token sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSockets.Core;
using WebSockets.Sockets;

namespace WebSockets
{
    // Implemented according to spec
    public sealed class WebSocketMessageClient : IWebSocketMessageClient, IDisposable
    {
        private static readonly ILogger Log = LogManager.GetLogger("WebSocketMessageClient");

        private const bool IsClient = true;
        /// <summary>
        /// Passed to every frame builder below, so each frame this client sends is masked, as RFC
        /// 6455 requires of client-to-server frames.
        /// </summary>
        private const bool MaskFrames = true;

        /// <summary>
        /// Send methods on any thread are the producers and the outgoing loop is the only consumer.
        /// Once the loop calls CompleteAsyncAdding, TryEnqueue fails and EnqueueMessage turns that
        /// into a WebSocketException.
        /// </summary>
        private readonly AsyncQueue<WebSocketMessageClientOutgoingMessage> _outgoingMessageQueue =
            new AsyncQueue<WebSocketMessageClientOutgoingMessage>();

        private readonly IClientWebSocket _webSocket;
        private readonly IWebSocketMessageClientSettings _settings;
        private readonly IWebSocketTraits _traits;

        /// <summary>
        /// Cancelled when a closing handshake starts, either in DisconnectAsyncInternal or on a
        /// received close frame. It is linked only into the outgoing and ping loops, so the
        /// incoming loop keeps reading and can still receive the remote close reply.
        /// </summary>
        private readonly CancellationTokenSource _disconnectCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Cancelled only inside Close(args), on the single transition to the closed state. It ends
        /// the incoming loop, cancels operations run through DoWithTimeoutAndCloseCancellation, and
        /// lets ObjectDisposedException from the closed socket be rethrown as
        /// OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _closeCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Created by the first DisconnectAsyncInternal call through CompareExchange, so later
        /// calls share it. HandleCloseFrameAsync completes it, Close() cancels it and
        /// Close(exception) faults it; DisconnectAsyncInternal awaits it.
        /// </summary>
        private TaskCompletionSource<bool> _gracefullDisconnectCompletionSource;

        private const int StateNotConnected = 0;
        private const int StateWasConnected = 1;
        private const int StateWasClosed = 2;

        /// <summary>
        /// Written to StateWasConnected by ConnectAsync; only Close(args) moves it to
        /// StateWasClosed, with a compare-exchange.
        /// </summary>
        private volatile int _state = StateNotConnected;
        /// <summary>
        /// Set before the disconnect token is cancelled, so when the close reply arrives
        /// HandleCloseFrameAsync does not answer it and reports the client as the initiator.
        /// </summary>
        private volatile bool _closeInitiatedByClient = false;

        /// <summary>
        /// Id of the thread that pumps the loops, recorded so Dispose can detect being called from
        /// it while it waits for that same thread.
        /// </summary>
        private int _loopThreadId = -1;

        private Task _loopTask;
        private DateTime _lastPingTime;
        /// <summary>
        /// Starts at MinValue, so until a pong arrives the time since the last pong is larger than
        /// any UnansweredPingTimeout.
        /// </summary>
        private DateTime _lastPongTime = DateTime.MinValue;

        /// <summary>
        /// Pings that PingLoop has given up on; PingLoop adds the current count here each time it
        /// raises PongTimedOut.
        /// </summary>
        private int _totalUnansweredPings;
        /// <summary>
        /// Pings sent by PingLoop since the last timeout reset; PingLoop increments it after each
        /// successful enqueue, and HandlePong decrements it but not below zero.
        /// </summary>
        private int _currentUnansweredPings;

        /// <summary>
        /// The three loop fields start as completed tasks, so DisconnectAsyncInternal can await
        /// _outgoingMessageLoopTask before the loops have been started.
        /// </summary>
        private Task _incommingMessageLoopTask = Task.FromResult(true);
        private Task _outgoingMessageLoopTask = Task.FromResult(true);
        private Task _pingLoopTask = Task.FromResult(true);

        /// <summary>
        /// Null until the first pong; afterwards it holds the time from the last stamped ping to
        /// the last pong.
        /// </summary>
        private TimeSpan? _latency;

        /// <summary>
        /// These events start with an empty handler, so they can be raised without a null check.
        /// UnhandledException does not, because TryHandleUnhandledException uses null to mean that
        /// no last-chance handler is registered.
        /// </summary>
        public event Action<WebSocketClientConnectedEventArgs> Connected = d => { };
        public event Action<WebSocketMessageReceivedEventArgs> MessageReceived = d => { };
        public event Action<WebSocketMessageReceivedEventArgs> PingReceived = d => { };
        public event Action<WebSocketMessageReceivedEventArgs> PongReceived = d => { };
        public event Action<WebSocketConnectionClosedEventArgs> ConnectionClosed = d => { };

        public event Action<WebSocketUnhandledExceptionEventArgs> UnhandledException;
        public event Action PongTimedOut = () => { };

        /// <summary>
        /// The socket is created once per client. After Close this instance cannot reconnect,
        /// because ConnectAsync throws ObjectDisposedException in the closed state.
        /// </summary>
        public WebSocketMessageClient(Func<IClientWebSocket> webSocketFactory, IWebSocketMessageClientSettings settings, IWebSocketTraits traits)
        {
            _webSocket = webSocketFactory();
            _settings = settings;
            _traits = traits;
        }

        public TimeSpan? Latency => _latency;

        public async Task ConnectAsync(Uri uri, IReadOnlyDictionary<string, string> additionalHeaders = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_state == StateWasClosed)
                throw new ObjectDisposedException(nameof(WebSocketMessageClient));
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            // A secure URI is rejected up front when the traits report that secure sockets are
            // unavailable, before anything is logged or connected.
            if (WebSocketUriUtils.IsSecureUri(uri) && !_traits.IsSecureWebSocketSupported)
                throw new NotSupportedException("Secure connection is not supported");

            Log.Info("Connecting to " + uri);

            // Connect runs under ConnectTimeout and the close token, so a concurrent Close aborts
            // it, and an expired timeout surfaces as WebSocketTimeoutException rather than a bare
            // cancellation.
            await DoWithTimeoutAndCloseCancellation(token => _webSocket.ConnectAsync(uri, additionalHeaders, token),
                cancellationToken, _settings.ConnectTimeout, "Connect timed out");

            // The state is set before Connected fires and before the loops start, so a Close from
            // a Connected handler already goes through the real closing path.
            _state = StateWasConnected;
            Connected(new WebSocketClientConnectedEventArgs(this, uri));

            // LongRunning gives StartLoops its own thread, because it blocks there pumping the
            // loop context until every loop ends. HideScheduler keeps tasks created inside the
            // loops on the default scheduler.
            _loopTask = Task.Factory.StartNew(StartLoops,
                TaskCreationOptions.LongRunning | TaskCreationOptions.HideScheduler);
            // Only a faulted loop task reaches this continuation; it logs the fault and re-raises
            // it outside the task.
            _loopTask.ContinueWith(OnMessageLoopUnhandledException, TaskContinuationOptions.OnlyOnFaulted);
        }

        public Task PingAsync(ArraySegment<byte> payload = default(ArraySegment<byte>),
            CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnection(cancellationToken);

            // Stamped at enqueue time, not send time, so Latency also includes any time the ping
            // waits in the outgoing queue.
            _lastPingTime = DateTime.Now;

            Log.Debug("Enqueueing ping frame");

            // The frame is built on the caller's thread; only the sending is deferred to the
            // outgoing loop.
            var frame = FrameHelper.MakeFrame(FrameOpCode.Ping, payload, MaskFrames);
            // The returned task belongs to the queued message. It completes after the loop sends
            // the frame, is cancelled if the message's token is already cancelled when it is
            // dequeued or if the loop stops first, and faults with a WebSocketException from the
            // send.
            return SendFrameAsync(frame, _settings.PingSendTimeout, cancellationToken);
        }

        public Task PongAsync(ArraySegment<byte> payload = default(ArraySegment<byte>),
            CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnection(cancellationToken);

            Log.Debug("Enqueueing pong frame");

            var frame = FrameHelper.MakeFrame(FrameOpCode.Pong, payload, MaskFrames);
            // Pongs share PingSendTimeout with pings rather than using SendTimeout.
            return SendFrameAsync(frame, _settings.PingSendTimeout, cancellationToken);
        }

        /// <summary>
        /// With null chunkSizes the payload goes as one Binary frame with FIN set; otherwise
        /// FrameHelper splits it by the given sizes and all the frames go out as one queued
        /// message, so no other message is sent between them.
        /// </summary>
        public Task SendBinaryMessageAsync(ArraySegment<byte> payload, int[] chunkSizes = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            EnsureConnection(cancellationToken);

            if (chunkSizes == null)
            {
                Log.Info("Enqueueing one frame binary message. Payload size (bytes): " + payload.Count);
                var frame = FrameHelper.MakeFrame(FrameOpCode.Binary, payload, MaskFrames);
                return SendFrameAsync(frame, _settings.SendTimeout, cancellationToken);
            }

            Log.Info($"Enqueueing fragmented binary message. Payload size (bytes): {payload.Count}, Number of chunks: {chunkSizes.Length}");
            var frames = FrameHelper.MakeFragmentedBinaryFrames(payload, chunkSizes, MaskFrames);
            return SendMultipleFramesAsync(frames, _settings.SendTimeout, cancellationToken);
        }

        public Task SendBinaryMessageAsync(ArraySegment<byte> payload, int chunkSize,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The single chunk size is turned into an array by FrameHelper.UniformChunkSizes, and
            // then the array overload runs.
            return SendBinaryMessageAsync(payload, FrameHelper.UniformChunkSizes(payload, chunkSize), cancellationToken);
        }

        public Task SendTextMessageAsync(string text, int[] chunkSizes = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Null text is rejected before the connection check, so a null argument gives
            // ArgumentNullException even when the client is not connected.
            if (text == null) throw new ArgumentNullException(nameof(text));

            EnsureConnection(cancellationToken);

            if (chunkSizes == null)
            {
                Log.Debug("Enqueueing one frame text message. Text length: " + text.Length);
                var frame = FrameHelper.MakeTextFrame(text, MaskFrames);
                return SendFrameAsync(frame, _settings.SendTimeout, cancellationToken);
            }

            Log.Debug($"Enqueueing fragmented text message. Text length: {text.Length}, Number of chunks: {chunkSizes.Length}");
            var frames = FrameHelper.MakeFragmentedTextFrames(text, chunkSizes, MaskFrames);
            return SendMultipleFramesAsync(frames, _settings.SendTimeout, cancellationToken);
        }

        public Task SendTextMessageAsync(string text, int chunkSize,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            EnsureConnection(cancellationToken);

            Log.Debug($"Enqueueing fragmented binary message. Text length: {text.Length}, Chunk size: {chunkSize}");

            var frames = FrameHelper.MakeFragmentedTextFrames(text, chunkSize, MaskFrames);
            return SendMultipleFramesAsync(frames, _settings.SendTimeout, cancellationToken);
        }

        /// <summary>
        /// With DisconnectTimeout set, the whole internal disconnect, including the wait for the
        /// server's close reply, races a delay. On timeout this method returns normally while the
        /// internal task keeps running, and that task's exceptions do not reach this caller.
        /// </summary>
        public async Task DisconnectAsync(WebSocketCloseStatus? closeStatus = null,
            ArraySegment<byte> reasonPayload = default(ArraySegment<byte>),
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_settings.DisconnectTimeout != null)
            {
                var timeoutTask = Task.Delay(_settings.DisconnectTimeout.Value);

                Task completedTask = await Task.WhenAny(timeoutTask,
                    DisconnectAsyncInternal(closeStatus, reasonPayload, cancellationToken));
                Log.Info(completedTask == timeoutTask ? "Disconnect timed out" : "Disconnected gracefuly");
            }
            else
            {
                await DisconnectAsyncInternal(closeStatus, reasonPayload, cancellationToken);
            }
        }

        /// <summary>
        /// The fault is logged, then re-awaited inside an async void lambda run through Send, so
        /// the exception is rethrown where no caller catches it instead of remaining only on an
        /// unobserved task.
        /// </summary>
        private static void OnMessageLoopUnhandledException(Task task)
        {
            Log.Fatal("Unhandled exception in message loops: " + task.Exception);
            var synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
            synchronizationContext.Send(
                async o =>
                {
                    await task;
                }, null);
        }

        /// <summary>
        /// Installs a MessageLoopSynchronizationContext as current on this thread and posts the
        /// loop start into it, so every await continuation in the loops returns to this single
        /// thread. RunOnCurrentThread pumps until CompleteAdding, which the continuation calls once
        /// all loops have finished. The posted callback runs before the pump can end, so innerTask
        /// is set by the time Wait is called.
        /// </summary>
        private void StartLoops()
        {
            Log.Trace("Starting message loops");

            var messageLoopSynchronizationContext = new MessageLoopSynchronizationContext();
            using (WebSocketExtensionsInternal.SubsituteCurrentSynchronizationContext(messageLoopSynchronizationContext))
            {
                _loopThreadId = Environment.CurrentManagedThreadId;
                Task innerTask = null;

                messageLoopSynchronizationContext.Post(_ =>
                {
                    innerTask =
                        MessageLoopAsync(_disconnectCancellationTokenSource.Token, _closeCancellationTokenSource.Token)
                            .ContinueWith(task => messageLoopSynchronizationContext.CompleteAdding());
                }, null);

                messageLoopSynchronizationContext.RunOnCurrentThread();
                innerTask.Wait();
            }
        }

        /// <summary>
        /// Returns the value of Close(args): false when this call actually closed an open
        /// connection, and true when it was already closed or never connected. A DisconnectAsync
        /// still waiting for the close reply is then cancelled.
        /// </summary>
        public bool Close()
        {
            var closed = Close(WebSocketConnectionClosedEventArgs.ConnectionClosedByClient(this));
            _gracefullDisconnectCompletionSource?.TrySetCanceled();

            return closed;
        }

        public bool IsConnected => _webSocket.State == WebSocketState.Open;

        public IClientWebSocket UnderlyingSocket => _webSocket;

        public Uri RemoteUri => _webSocket.RemoteUri;


        /// <summary>
        /// The linked token fires on either disconnect or close. The outgoing and ping loops stop
        /// on it, while the incoming loop stops only on the close token and uses the linked token
        /// just for pong replies. The ping loop runs only when PingInterval is set.
        /// </summary>
        private Task MessageLoopAsync(CancellationToken disconnectCancellationToken,
            CancellationToken closeCancellationToken)
        {
            var cancellationToken = CancellationTokenSource
                .CreateLinkedTokenSource(disconnectCancellationToken, closeCancellationToken).Token;

            _incommingMessageLoopTask = IncommingMessageLoop(closeCancellationToken, cancellationToken);
            _outgoingMessageLoopTask = OutgoingMessageLoop(cancellationToken);
            _pingLoopTask = _settings.PingInterval != null
                ? PingLoop(cancellationToken)
                : Task.FromResult(true);

            return Task.WhenAll(_incommingMessageLoopTask, _outgoingMessageLoopTask, _pingLoopTask);
        }

        /// <summary>
        /// Frames are read and dispatched one at a time, so events fire in receive order on the
        /// loop thread. frames holds the fragments of the message being assembled, and
        /// recievingFragmented is true from its first non-FIN Text or Binary frame until the FIN
        /// continuation.
        /// </summary>
        private async Task IncommingMessageLoop(CancellationToken incommingLoopCancellationToken,
            CancellationToken pingLoopCancellationToken)
        {
            Log.Debug("Starting incomming message loop");

            var frames = new Queue<Frame>();
            bool recievingFragmented = false;
            try
            {
                // The catch blocks sit outside this loop, so any WebSocketException, whatever its
                // severity, ends reception after OnWebSocketException has handled it.
                while (!incommingLoopCancellationToken.IsCancellationRequested)
                {
                    Log.Trace("Waiting for incomming frame");
                    var frame = await ReceiveFrameAsync(incommingLoopCancellationToken);
                    Log.Debug("Frame received: " + frame);

                    switch (frame.OpCode)
                    {
                        case FrameOpCode.Continuation:
                            HandleContinuationFrame(frame, frames);
                            if (frame.Fin)
                                recievingFragmented = false;
                            break;
                        case FrameOpCode.Text:
                            HandleTextFrame(frame, frames, ref recievingFragmented);
                            break;
                        case FrameOpCode.Binary:
                            HandleBinaryFrame(frame, frames, ref recievingFragmented);
                            break;
                        case FrameOpCode.Ping:
                            // The ping is handled before the next frame is read, so its pong is
                            // queued in order, and passing the linked token means no pong is sent
                            // once disconnecting has begun.
                            await HandlePingAsyncSafe(frame, pingLoopCancellationToken);
                            break;
                        case FrameOpCode.Pong:
                            HandlePong(frame);
                            break;
                        case FrameOpCode.Close:
                            await HandleCloseFrameAsync(frame, incommingLoopCancellationToken);
                            break;
                    }
                }
            }
            catch (OperationCanceledException) when (incommingLoopCancellationToken.IsCancellationRequested)
            {
                Log.Debug("Stopping incomming message loop");
                // do not handle operation canceled, just stop
            }
            catch (WebSocketException webSocketException)
            {
                await OnWebSocketException(webSocketException);
            }

            Log.Debug("Incomming message loop finished");
        }

        /// <summary>
        /// A single consumer sends one message at a time, so the frames of a fragmented message are
        /// never interleaved with another message. The loop also stops as soon as the socket state
        /// leaves Open.
        /// </summary>
        private async Task OutgoingMessageLoop(CancellationToken cancellationToken)
        {
            Log.Debug("Starting outgoing message loop");
            try
            {
                while (!cancellationToken.IsCancellationRequested && _webSocket.State == WebSocketState.Open)
                {
                    Log.Debug("Waiting for outgoing message");
                    var nextOutgoingMessage = await _outgoingMessageQueue.DequeueAsync(cancellationToken);

                    // Each dequeued message is disposed after it is handled, including when the
                    // continue below skips it.
                    using (var outgoingMessage = nextOutgoingMessage)
                    {
                        Log.Debug("Dequeued outgoing message: " + outgoingMessage);
                        try
                        {
                            // A message whose own token was cancelled while it waited in the queue
                            // is dropped without touching the socket.
                            if (outgoingMessage.CancellationToken.IsCancellationRequested)
                            {
                                outgoingMessage.TaskCompletionSource.TrySetCanceled();
                                continue;
                            }
                            EnsureConnection(cancellationToken);

                            await HandleOutgoingMessage(outgoingMessage, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            // The message is always cancelled; the loop stops only if its own
                            // token caused this, and otherwise it goes on to the next message.
                            outgoingMessage.TaskCompletionSource.TrySetCanceled();
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        catch (WebSocketException ex)
                        {
                            // The failure faults this message's task and goes through severity
                            // handling; the loop keeps going while the socket stays Open.
                            outgoingMessage.TaskCompletionSource.TrySetException(ex);
                            await OnWebSocketException(ex);
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                Log.Debug("Stopping outgoing message loop");
                // do not handle operation canceled, just stop
            }
            catch (OperationCanceledException)
            {
                Log.Error("OperationCanceledException of unknown origin was thrown");
                throw;
            }

            Log.Debug("Cancelling unsent messages");

            // Runs after the loop exits normally or by its own cancellation. Closing the queue
            // makes later EnqueueMessage calls throw, and each message still queued is cancelled,
            // so no caller task is left pending.
            var messagesLeft = _outgoingMessageQueue.CompleteAsyncAdding();
            foreach (var message in messagesLeft)
            {
                Log.Debug($"Cancelling message with id {message.MessageId}");
                message.TryCancel();
            }

            Log.Debug("Outgoing message loop finished");
        }

        /// <summary>
        /// Checks once per interval for overdue pongs and then sends a new ping. Example with a 5 s
        /// interval and a 12 s UnansweredPingTimeout: the last pong at 20 s, and pings at 25 s and
        /// 30 s unanswered. At 35 s the count is 2 and 15 s have passed since that pong, so
        /// PongTimedOut fires, 2 moves into the total, the count resets to 0, and the new ping
        /// makes it 1.
        /// </summary>
        private async Task PingLoop(CancellationToken cancellationToken)
        {
            if (_settings.PingInterval == null)
                return;

            Log.Debug("Starting ping loop");
            var interval = _settings.PingInterval.Value;

            try
            {
                while (!cancellationToken.IsCancellationRequested && _webSocket.State == WebSocketState.Open)
                {
                    await Task.Delay(interval, cancellationToken);

                    var timeSinceLastPong = DateTime.Now - _lastPongTime;

                    Log.Debug($"Unanswered ping count {_currentUnansweredPings}, last pong received from server was {timeSinceLastPong} ago");

                    // Elapsed time is measured from the last pong, not from the oldest unanswered
                    // ping.
                    if (_currentUnansweredPings > 0 &&
                        timeSinceLastPong > _settings.UnansweredPingTimeout)
                    {
                        Log.Warn("Pong timed out");
                        PongTimedOut();

                        _totalUnansweredPings += _currentUnansweredPings;
                        _currentUnansweredPings = 0;
                    }

                    try
                    {
                        // PingAsync is not async, so a failed connection check or enqueue throws
                        // here synchronously and the counter below is not incremented for a ping
                        // that was never queued.
                        var pingTask = PingAsync(cancellationToken: cancellationToken);
                        _currentUnansweredPings++;
                        await pingTask;
                    }
                    catch (WebSocketException)
                    {
                        // if the frame can't be sent, the connection is already broken and
                        // will be handle by another loop, so we can safely ignore the exception
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation by the loop's own token ends the loop normally; cancellation from
                // anywhere else is rethrown and faults the loop.
                if (!cancellationToken.IsCancellationRequested)
                {
                    Log.Error("OperationCanceledException of unknown origin wasthrown");
                    throw;
                }
            }

            Log.Debug("Ping loop finished");
        }

        /// <summary>
        /// The loop token, the message's timeout and the close token all apply; the message's own
        /// token is added inside SendMessageInternalAsync.
        /// </summary>
        private Task HandleOutgoingMessage(WebSocketMessageClientOutgoingMessage outgoingMessage, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var timeoutMessage = outgoingMessage.GetTimeoutMessage();
            return DoWithTimeoutAndCloseCancellation(token => SendMessageInternalAsync(outgoingMessage, token),
                cancellationToken, outgoingMessage.Timeout, timeoutMessage);
        }

        /// <summary>
        /// Close disposes the socket while a receive may be pending. In that case the
        /// ObjectDisposedException is turned into a close-token cancellation, which the incoming
        /// loop's filter treats as a normal stop.
        /// </summary>
        private async Task<Frame> ReceiveFrameAsync(CancellationToken cancellationToken)
        {
            try
            {
                return await _webSocket.ReceiveFrameAsync(cancellationToken);
            }
            catch (ObjectDisposedException)
            {
                _closeCancellationTokenSource.Token.ThrowIfCancellationRequested();
                throw;
            }
        }

        /// <summary>
        /// Either the caller's token or the loop's token can cancel the send. The message carries
        /// either one Frame or a Frames collection, which is read from Frames.Value only here at
        /// send time.
        /// </summary>
        private async Task SendMessageInternalAsync(WebSocketMessageClientOutgoingMessage outgoingMessage, CancellationToken cancellationToken)
        {
            using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                outgoingMessage.CancellationToken))
            {
                if (outgoingMessage.Frame != null)
                {
                    Log.Debug("Sending enqueued outgoing one frame message: " + outgoingMessage);
                    await _webSocket.SendFrameAsync(outgoingMessage.Frame, linkedSource.Token);
                }
                else
                {
                    Log.Debug("Sending enqueued outgoing multiple frame message: " + outgoingMessage);
                    Frame[] frames = outgoingMessage.Frames.Value;
                    // An empty fragmented message is rejected as a protocol error before anything
                    // is written.
                    if (frames.Length == 0)
                        throw OnWebSocketProtocolException("Fragmented message with no frames is illegal");
                    await _webSocket.SendMultipleFramesAsync(frames, linkedSource.Token, _disconnectCancellationTokenSource.Token);
                }
            }
            // Success is set only after the send returns; failures leave this method, and the
            // outgoing loop's catch blocks cancel or fault the task instead.
            outgoingMessage.TaskCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// PingReceived always fires. A pong is queued only when AnswerPings is set and
        /// disconnecting has not begun; cancellation of that pong is ignored, while a
        /// WebSocketException from it propagates to the incoming loop.
        /// </summary>
        private async Task HandlePingAsyncSafe(Frame frame, CancellationToken cancellationToken)
        {
            OnPingReceived(WebSocketMessage.PingMessage(frame.Payload));
            if (_settings.AnswerPings && !cancellationToken.IsCancellationRequested)
            {
                Log.Debug("Answering ping with pong");
                try
                {
                    await PongAsync(cancellationToken: cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private void HandlePong(Frame frame)
        {
            OnPongReceived(WebSocketMessage.PongMessage(frame.Payload));
            // Any pong arriving while no ping is outstanding is logged as unsolicited, and the
            // counter stays at zero.
            if (_currentUnansweredPings > 0)
            {
                _currentUnansweredPings--;
            }
            else
            {
                Log.Warn("Unsolicited pong");
            }

            _lastPongTime = DateTime.Now;
            // Example: a ping stamped at T and its pong arriving at T+40 ms give a Latency of 40
            // ms. An unsolicited pong is also measured against the last stamped ping.
            _latency = _lastPongTime - _lastPingTime;

            Log.Debug($"Last ping latency: {_latency}");
            Log.Debug($"Unanswered pings count after this pong {_currentUnansweredPings}");
        }

        private async Task HandleCloseFrameAsync(Frame closeFrame, CancellationToken incommingLoopCancellationToken)
        {
            // The disconnect token is cancelled first, so the outgoing and ping loops stop and
            // nothing else is sent after the close frame.
            _disconnectCancellationTokenSource.CancelSafe();

            var closeMessage = CloseMessageFromFrame(closeFrame);

            // Only a close started by the remote is answered, by echoing its status and reason.
            // When the client started the close, this frame is the reply and the handshake is
            // already complete.
            if (!_closeInitiatedByClient && _settings.GracefulClose)
            {
                Log.Debug("Received close frame from remote. Trying to respond");
                // The close token is not linked here, and only DisconnectTimeout or the close
                // token can cancel the reply.
                await DoWithTimeoutCancellation(
                    token => _webSocket.DisconnectAsync(closeMessage.CloseStatus, closeMessage.Payload, token),
                    incommingLoopCancellationToken, _settings.DisconnectTimeout, "Disconnect timed out");
            }

            string by = _closeInitiatedByClient ? "client" : "remote";
            Log.Info($"Connection closed by {by}. Close Status: {closeMessage.CloseStatus.ToCloseStatusString()}, Reason: {closeMessage.GetReasonText()}");

            // Fires ConnectionClosed and cancels the close token, which ends the incoming loop at
            // its next check.
            Close(closeMessage);

            // Completed after Close, so by the time a waiting DisconnectAsync returns,
            // ConnectionClosed has already fired.
            _gracefullDisconnectCompletionSource?.TrySetResult(true);
        }

        /// <summary>
        /// The first two payload bytes are the status code in network byte order, and the rest is
        /// the reason. Example: bytes 0x03 0xE8 become 1000 (normal closure), with the bytes
        /// swapped first on little-endian hosts for BitConverter. A payload shorter than two bytes
        /// yields a close message without a status.
        /// </summary>
        private static WebSocketMessage CloseMessageFromFrame(Frame closeFrame)
        {
            var count = closeFrame.Payload.Count;
            if (count >= 2)
            {
                var bytes = closeFrame.Payload.Array;
                var closeStatus = (WebSocketCloseStatus)BitConverter.ToInt16(
                    BitConverter.IsLittleEndian ? new[] { bytes[1], bytes[0] } : new[] { bytes[0], bytes[1] }, 0);
                return WebSocketMessage.CloseMessage(closeStatus, new ArraySegment<byte>(bytes, 2, count - 2));
            }
            return WebSocketMessage.CloseMessage();
        }

        /// <summary>
        /// A FIN frame outside a fragmented message is delivered at once, and a non-FIN frame
        /// starts a new fragmented message. While a message is being assembled, a Binary frame
        /// always fails: with FIN set ValidateFragmented throws, and without it the else branch
        /// throws.
        /// </summary>
        private void HandleBinaryFrame(Frame frame, Queue<Frame> frames, ref bool receivingFragmented)
        {
            if (receivingFragmented)
                ValidateFragmented(frame);

            if (frame.Fin && !receivingFragmented)
            {
                Log.Debug("One frame binary message received");
                OnMessageReceived(WebSocketMessage.BinaryMessage(frame.Payload));
            }
            else if (!receivingFragmented)
            {
                Log.Debug("Received first frame of fragmented binary message");
                receivingFragmented = true;
                frames.Enqueue(frame);
            }
            else
            {
                throw OnWebSocketProtocolException("Received non-zero non-control opcode while expecting continuation frame");
            }
        }

        /// <summary>
        /// Same three cases as HandleBinaryFrame, with a Text message delivered instead.
        /// </summary>
        private void HandleTextFrame(Frame frame, Queue<Frame> frames, ref bool receivingFragmented)
        {
            if (receivingFragmented)
                ValidateFragmented(frame);

            if (frame.Fin && !receivingFragmented)
            {
                Log.Debug("One frame text message received");
                OnMessageReceived(WebSocketMessage.TextMessage(frame.Payload));
            }
            else if (!receivingFragmented)
            {
                Log.Debug("Received first frame of fragmented text message");
                receivingFragmented = true;
                frames.Enqueue(frame);
            }
            else
            {
                throw OnWebSocketProtocolException("Received non-zero non-control opcode while expecting continuation frame");
            }
        }

        /// <summary>
        /// Every continuation frame is queued. Only the frame with FIN set triggers validation and
        /// assembly of the whole queued message, using the opcode of the first queued frame.
        /// </summary>
        private void HandleContinuationFrame(Frame frame, Queue<Frame> frames)
        {
            Log.Debug("Adding received frame to pending fragmented frames");
            frames.Enqueue(frame);

            if (frame.Fin)
            {
                Log.Debug("Frame with FIN bit set received");
                var firstFrame = frames.Peek();

                try
                {
                    // A count of 1 means a FIN continuation arrived with no starting frame, and
                    // opcode 0 at the head means the message began with a continuation frame.
                    if (frames.Count == 1 || (byte)firstFrame.OpCode == 0)
                        throw OnWebSocketProtocolException("Fragmented message can't start with a frame with the FIN bit set and opcode set to 0");

                    switch (firstFrame.OpCode)
                    {
                        case FrameOpCode.Close:
                        case FrameOpCode.Ping:
                        case FrameOpCode.Pong:
                            throw OnWebSocketProtocolException("Control frames MUST NOT be fragmented");
                    }

                    Log.Debug($"Trying to get payload bytes from pending fragmented frames. Message type: {firstFrame.OpCode.ToOpCodeName()}");
                    // The payloads of all queued frames, first frame included, are concatenated
                    // into one array for the event.
                    var bytes = FrameHelper.GetPayloadFromFragmentedFrames(frames.ToArray());

                    Log.Debug($"Payload concatenaded successfuly, total message length (bytes) is {bytes.Length}");

                    switch (firstFrame.OpCode)
                    {
                        case FrameOpCode.Text:
                            OnMessageReceived(WebSocketMessage.TextMessage(bytes));
                            break;
                        case FrameOpCode.Binary:
                            OnMessageReceived(WebSocketMessage.BinaryMessage(bytes));
                            break;
                        default:
                            throw OnWebSocketProtocolException("Unknown frame opcode");
                    }
                }
                finally
                {
                    // The queue is cleared even when validation throws, so no stale fragment is
                    // left in front of the next message.
                    Log.Debug("Clearing pending and processed fragmented frames");
                    frames.Clear();
                }
            }
        }

        private void OnMessageReceived(WebSocketMessage message)
        {
            Log.Trace("Received Message: " + message);
            Log.Trace("Firing MessageReceived event");
            FireMessageEvent(MessageReceived, message);
        }

        private void OnPingReceived(WebSocketMessage pingMessage)
        {
            Log.Debug("Ping received");
            FireMessageEvent(PingReceived, pingMessage);
        }

        private void OnPongReceived(WebSocketMessage pongMessage)
        {
            Log.Debug("Pong received");
            FireMessageEvent(PongReceived, pongMessage);
        }

        /// <summary>
        /// An exception from a subscriber goes to UnhandledException. If no handler is registered
        /// or it leaves Handled false, the exception is rethrown out of the incoming loop.
        /// </summary>
        private void FireMessageEvent(Action<WebSocketMessageReceivedEventArgs> handler, WebSocketMessage message)
        {
            try
            {
                handler(new WebSocketMessageReceivedEventArgs(this, message));
            }
            catch (Exception exception)
            {
                if (!TryHandleUnhandledException(exception))
                    throw;
            }
        }

        private bool TryHandleUnhandledException(Exception exception)
        {
            if (UnhandledException == null)
            {
                Log.Warn("No last-chance exception handler found. Rethrowing the exception");
                return false;
            }

            Log.Warn("Passing unhandled exception to last-chance exception handler");
            var eventArgs = new WebSocketUnhandledExceptionEventArgs(this, exception);
            UnhandledException(eventArgs);
            // The result is whatever the subscribers set on Handled, which defaults to the value
            // set by the event args constructor.
            return eventArgs.Handled;
        }

        /// <summary>
        /// CanContinue only logs. MustDisconnect tries a closing handshake when GracefulClose is
        /// set and otherwise closes at once. Unknown and MustForceClose close at once. Any other
        /// severity goes through the public Close.
        /// </summary>
        private async Task OnWebSocketException(WebSocketException webSocketException)
        {
            switch (webSocketException.Severity)
            {
                case WebSocketExceptionSeverity.CanContinue:
                    Log.Warn("Recoverable WebSocket exception occured", webSocketException);
                    break;
                case WebSocketExceptionSeverity.MustDisconnect:
                    if (_settings.GracefulClose)
                    {
                        Log.Error("WebSocket exception occured, trying to disconnect gracefuly", webSocketException);
                        try
                        {
                            // This goes through the public DisconnectAsync, so DisconnectTimeout
                            // bounds the attempt.
                            await DisconnectOnExceptionAsync(webSocketException);
                        }
                        catch (WebSocketException disconnectException)
                        {
                            Log.Error("Graceful disconnect failed, closing");
                            // If the graceful attempt itself fails with a WebSocketException, the
                            // connection is closed with that later exception.
                            Close(disconnectException);
                        }
                    }
                    else
                    {
                        Log.Error("WebSocket exception occured, closing connection");
                        Close(webSocketException);
                    }
                    break;
                case WebSocketExceptionSeverity.Unknown:
                case WebSocketExceptionSeverity.MustForceClose:
                    Log.Error("WebSocket exception occured, closing connection", webSocketException);
                    Close(webSocketException);
                    break;
                default:
                    Log.Warn("Unknown exception severity");
                    Close();
                    break;
            }
        }

        /// <summary>
        /// A failure of the underlying socket returns without sending a close frame. Only the three
        /// exception types below send one; any other type sends nothing.
        /// </summary>
        private async Task DisconnectOnExceptionAsync(WebSocketException webSocketException)
        {
            if (webSocketException.InnerException is CustomSocketException)
            {
                Log.Warn("Error occured in underlying connection, can't disconnect gracefully");
                return;
            }

            // The exception message, UTF-8 encoded, is used as the close reason for the protocol
            // and data errors.
            var message = new ArraySegment<byte>(Encoding.UTF8.GetBytes(webSocketException.Message));
            Log.Debug("Trying to send close frame with appropriate close status to server");

            // Note: assuming that client always send masked frames
            // The spec describes that we should sent status code in received close frame,
            // but seems client can't know exact reason for disconnect
            if (webSocketException is WebSocketMessageTooLongException)
            {
                await DisconnectAsync(WebSocketCloseStatus.MessageTooBig);
            }
            else if (webSocketException is WebSocketProtocolException)
            {
                await DisconnectAsync(WebSocketCloseStatus.ProtocolError, message);
            }
            else if (webSocketException is WebSocketDataNotConsistentException)
            {
                await DisconnectAsync(WebSocketCloseStatus.InvalidMessageType, message);
            }
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write throw around the call and
        /// the stack trace starts at their line.
        /// </summary>
        private static WebSocketException OnWebSocketProtocolException(string message)
        {
            var error = "Web Socket protocol violated: " + message;
            Log.Error(error);
            return new WebSocketProtocolException(error);
        }

        /// <summary>
        /// Inside a fragmented message, the only frame that may carry FIN is a continuation.
        /// </summary>
        private static void ValidateFragmented(Frame frame)
        {
            if (frame.Fin && frame.OpCode != FrameOpCode.Continuation)
                throw OnWebSocketProtocolException("Fragmented message should be terminated by a single frame with the FIN bit set and an opcode of 0.");
        }

        /// <summary>
        /// Links the timeout, the caller's token and the close token into one token for func.
        /// Example: with a 5 s timeout and a stalled send, the linked token fires at 5 s, func
        /// throws OperationCanceledException, the timeout token is set, and the caller sees
        /// WebSocketTimeoutException instead.
        /// </summary>
        private async Task DoWithTimeoutAndCloseCancellation(Func<CancellationToken, Task> func, CancellationToken cancellationToken, TimeSpan? timeout,
            string timeoutMessage = null)
        {
            timeoutMessage = timeoutMessage ?? String.Empty;

            using (var timeoutTokenSource = GetTimeoutTokenSource(timeout))
            {
                CancellationToken timeoutToken = timeoutTokenSource.Token;
                CancellationToken closeCancellationToken = _closeCancellationTokenSource.Token;

                using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutToken, cancellationToken, closeCancellationToken))
                {
                    try
                    {
                        var task = func(linkedSource.Token);
                        // This second task is tied to the caller's token, so WhenAny can end the
                        // wait when the caller cancels; Unwrap then rethrows the outcome of
                        // whichever task finished first.
                        var cancellationTask = cancellationToken.CanceledFromCancellationToken(task);

                        await Task.WhenAny(cancellationTask, task).Unwrap();
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        // Disposal caused by Close is reported as a cancellation; any other
                        // disposal is rethrown unchanged.
                        closeCancellationToken.ThrowIfCancellationRequested();
                        throw;
                    }
                    catch (OperationCanceledException)
                    {
                        // Timeout wins over the other tokens only when the timeout token itself
                        // has fired; any other cancellation propagates as it is.
                        if (timeoutToken.IsCancellationRequested)
                        {
                            Log.Warn("Timeout: " + timeoutMessage);
                            throw new WebSocketTimeoutException("Operation timed out and was cancelled");
                        }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Steps in order: check the connection, claim the shared completion source, mark the close
        /// as client-initiated, cancel the disconnect token, wait for the outgoing loop to exit,
        /// send the close frame, then await the completion source until the server's close reply or
        /// Close settles it.
        /// </summary>
        private async Task DisconnectAsyncInternal(WebSocketCloseStatus? closeStatus = null,
            ArraySegment<byte> reasonPayload = default(ArraySegment<byte>),
            CancellationToken cancellationToken = default(CancellationToken))
        {
            Log.Info("Disconnecting with status " + closeStatus.ToCloseStatusString());

            EnsureConnection(cancellationToken);

            // Only the first caller installs a new source; previousCompletionSource is non-null
            // for any later call.
            var previousCompletionSource = Interlocked.CompareExchange(ref _gracefullDisconnectCompletionSource,
                new TaskCompletionSource<bool>(), null);
            // When disconnecting is already under way, either because a close frame was received
            // or because another call got here first, this call just waits on the shared
            // completion source.
            if (_disconnectCancellationTokenSource.IsCancellationRequested)
            {
                if (previousCompletionSource == null)
                    Log.Warn("Server already sent close frame.");
                else
                    Log.Warn("DisconnectAsync has already been called");

                await _gracefullDisconnectCompletionSource.Task;
                return;
            }

            var realCloseStatus = closeStatus ?? WebSocketCloseStatus.Normal;

            _closeInitiatedByClient = true;
            // The outgoing loop is awaited before the close frame goes out, so no data frame is
            // sent after it.
            _disconnectCancellationTokenSource.CancelSafe();

            // we need to block receiving frames while we sending close frame
            // or there is a chance that we will receive an extra frame
            await _outgoingMessageLoopTask; // wait will be sending any pending messages
            Log.Debug("Outgoing message loop stopped");

            // Cancelling the caller's token ends the final wait for the server's reply by
            // cancelling the shared source.
            using (cancellationToken.Register(() => _gracefullDisconnectCompletionSource.TrySetCanceled()))
            {
                try
                {
                    // The close token is not linked here, and a caller cancellation or
                    // DisconnectTimeout becomes a hard Close followed by a rethrow.
                    await DoWithTimeoutCancellation(
                        token => _webSocket.DisconnectAsync(realCloseStatus, reasonPayload, token),
                        cancellationToken, _settings.DisconnectTimeout, "Disconnect timed out");
                }
                catch (OperationCanceledException)
                {
                    Log.Warn("Graceful disconnect was canceled, closing connection");
                    Close();
                    throw;
                }
            }

            // wait for exiting from loops
            await _gracefullDisconnectCompletionSource.Task;
        }

        /// <summary>
        /// Like DoWithTimeoutAndCloseCancellation, but the race against cancellation also watches
        /// the linked token, so the timeout ends the wait even when func ignores its token.
        /// </summary>
        private async Task DoWithTimeoutCancellation(Func<CancellationToken, Task> func,
            CancellationToken cancellationToken, TimeSpan? timeout, string timeoutMessage = null)
        {
            timeoutMessage = timeoutMessage ?? String.Empty;

            // The close token is not linked here, so a disconnect handshake can still run while
            // the socket is being closed. The timeout source is disposed together with the linked source.
            var timeoutTokenSource = GetTimeoutTokenSource(timeout);
            CancellationToken timeoutToken = timeoutTokenSource.Token;
            CancellationToken closeCancellationToken = _closeCancellationTokenSource.Token;

            using (timeoutTokenSource)
            using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutToken, cancellationToken))
            {
                try
                {
                    var task = func(linkedSource.Token);
                    var cancellationTask = linkedSource.Token.CanceledFromCancellationToken(task);

                    await Task.WhenAny(cancellationTask, task).Unwrap();
                    return;
                }
                catch (ObjectDisposedException)
                {
                    // Disposal is reported as a cancellation only when the client has already
                    // closed; otherwise it is rethrown.
                    closeCancellationToken.ThrowIfCancellationRequested();
                    throw;
                }
                catch (OperationCanceledException)
                {
                    if (timeoutToken.IsCancellationRequested)
                    {
                        Log.Warn("Timeout: " + timeoutMessage);
                        throw new WebSocketTimeoutException("Operation timed out and was cancelled");
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// A null timeout gives a source that never fires, so the callers can link it without a
        /// separate branch.
        /// </summary>
        private static CancellationTokenSource GetTimeoutTokenSource(TimeSpan? timeout)
        {
            if (timeout == null)
                return new CancellationTokenSource();
            return new CancellationTokenSource(timeout.Value);
        }

        /// <summary>
        /// The queued message owns the timeout and the caller's token, and its task is what the
        /// public send methods return.
        /// </summary>
        private Task SendFrameAsync(Frame frame, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var message = WebSocketMessageClientOutgoingMessage.OneFrameMessage(frame, timeout, cancellationToken);
            EnqueueMessage(message);
            return message.TaskCompletionSource.Task;
        }

        private Task SendMultipleFramesAsync(IEnumerable<Frame> frames, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var message = WebSocketMessageClientOutgoingMessage.MultipleFramesMessage(frames, timeout, cancellationToken);
            EnqueueMessage(message);
            return message.TaskCompletionSource.Task;
        }

        private void EnqueueMessage(WebSocketMessageClientOutgoingMessage message)
        {
            Log.Debug("Enqueueing message: " + message);
            // TryEnqueue fails once the outgoing loop has shut the queue.
            if (!_outgoingMessageQueue.TryEnqueue(message))
                throw new WebSocketException("Can't send message, WebSocket is disconnecting or is already disconnected");
        }

        private void EnsureConnection(CancellationToken cancellationToken)
        {
            // A cancelled token is reported first, and again in the not-open branch, so
            // cancellation always wins over "not connected".
            cancellationToken.ThrowIfCancellationRequested();
            if (UnderlyingSocket == null || UnderlyingSocket.State != WebSocketState.Open)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new WebSocketException("WebSocket is not connected");
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        private void Close(WebSocketMessage closeMessage)
        {
            var args = _closeInitiatedByClient
                ? WebSocketConnectionClosedEventArgs.ClientSentClosingHandshake(this, closeMessage)
                : WebSocketConnectionClosedEventArgs.ServerSentClosingHandshake(this, closeMessage);
            Close(args);
        }

        /// <summary>
        /// The compare-exchange lets only the first call on a connected client do the work.
        /// Subscribers of ConnectionClosed run before the close token is cancelled and the socket
        /// is closed. It returns false for that call and true when the client was already closed or
        /// never connected.
        /// </summary>
        private bool Close(WebSocketConnectionClosedEventArgs args)
        {
            Log.Debug("Closing");
            var state = Interlocked.CompareExchange(ref _state, StateWasClosed, StateWasConnected);
            if (state == StateWasConnected)
            {
                Log.Debug("Firing ConnectionClosed once");
                ConnectionClosed(args);
                Log.Trace("Closing underlying WebSocket");
                _closeCancellationTokenSource.CancelSafe();
                _webSocket.Close();
                Log.Debug(args.ToString());
                Log.Debug("Closed");
                return false;
            }
            if (state == StateNotConnected)
            {
                Log.Warn("Was not connected");
                return true; // closed actually
            }
            if (state == StateWasClosed)
            {
                Log.Warn("Already closed");
                return true;
            }
            Log.Error("Unknown previous state");
            return true;
        }

        /// <summary>
        /// Faulting the shared source makes a waiting DisconnectAsync observe this exception.
        /// </summary>
        private void Close(WebSocketException exception)
        {
            _gracefullDisconnectCompletionSource?.TrySetException(exception);
            Close(WebSocketConnectionClosedEventArgs.ConnectionFailed(this, exception));
        }

        /// <summary>
        /// Close runs first, so the loops stop, and then the loop task is awaited before the queue,
        /// socket and token sources are disposed, so no loop uses them after disposal. A socket
        /// already in the Disposed state marks a second Dispose call, which returns early.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (_webSocket.State == WebSocketState.Disposed)
            {
                Log.Warn("Double dispose");
                return;
            }

            Log.Debug("Disposing");

            Close();

            // Waiting on _loopTask from the loop thread blocks the thread that must finish the
            // loops; this case is only logged, and the wait still happens.
            if (Environment.CurrentManagedThreadId == _loopThreadId)
                Log.Fatal("Disposing from loop synchronization context will dead-lock the thread.");

            Log.Debug("Waiting for message loop to complete");
            _loopTask?.Wait();
            Log.Debug("Message loop completed");

            _outgoingMessageQueue.Dispose();
            _webSocket.Dispose();

            _closeCancellationTokenSource.Dispose();
            _disconnectCancellationTokenSource.Dispose();

            Log.Debug("Disposed");
        }
    }
}
