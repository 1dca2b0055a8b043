/*
 * Runs a client WebSocket as a message transport. After the socket connects, two loops run side by
 * side. The send loop drains jobs from the channel reader, optionally deflate-encodes each payload
 * and sends it as one whole message. The receive loop gathers frames into complete messages and
 * writes them to the channel writer. The loops share two cancellation sources: the transport
 * source ends both loops' channel and send work, while the receive source can fire after a delay
 * so a graceful close can still read the server's reply. Once both loops end, a continuation
 * disposes the socket, completes the writer and raises Stopped, with a TransportException if
 * either loop faulted.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Channels;
using Nucleus.Extensions;
using Nucleus.Logging;
using Nucleus.Transports.Accumulation;
using Nucleus.Transports.Compression;
using Nucleus.WebSockets;

namespace Nucleus.Transports
{
    public class WebSocketTransport : TransportBase
    {
        private const string Name = "websocket";
        /// <summary>
        /// Used when the constructor gets no delay; after a graceful close the receive loop keeps
        /// reading for this long before its token fires, giving the server time to send its close
        /// frame.
        /// </summary>
        private static readonly TimeSpan DefaultReceiveCancellationDelay = TimeSpan.FromSeconds(5.0);
        private static readonly Logger Log = LogManager.GetLogger("WebSocketTransport");

        /// <summary>
        /// Disposed by the continuation built in InternalStart, or by Connect when the handshake
        /// fails.
        /// </summary>
        private readonly IClientWebSocket _webSocket;
        /// <summary>
        /// Cancelled when either loop ends (the receive loop's finally block, and the send loop
        /// through TriggerCancel), so one loop ending stops the other's channel waits and writes.
        /// </summary>
        private readonly CancellationTokenSource _transportCts;
        /// <summary>
        /// Governs only the receive loop: cancelled at once on a non-graceful close, or after
        /// _receiveCancellationDelay on a graceful one.
        /// </summary>
        private readonly CancellationTokenSource _receiveCts;
        private readonly TimeSpan _receiveCancellationDelay;
        private readonly LogContext _logContext;
        /// <summary>
        /// Flipped from 0 to 1 with Interlocked.CompareExchange, so that when Stop, the send loop
        /// and its error paths all call CloseWebSocket, only the first of them sends a close frame.
        /// </summary>
        private int _closeOutputCalled = 0;

        /// <summary>
        /// Set in InternalStart; its reader feeds the send loop and its writer takes the messages
        /// the receive loop completes.
        /// </summary>
        private Channel<byte[], Job<byte[]>> _channel;

        private string _connectionId;

        /// <summary>
        /// Set only by the continuation after both loops have ended; Stop returns early once it is
        /// true.
        /// </summary>
        private bool _stopped;

        /// <summary>
        /// Both are fixed in Connect from the negotiated extensions and read once by each loop when
        /// it starts.
        /// </summary>
        private DeflateSettings _incomingDataDeflateSettings;
        private DeflateSettings _outgoingDataDeflateSettings;

        public override TransferMode Mode { get; protected set; } = TransferMode.Binary;
        /// <summary>
        /// Starts completed, so a Stop before any start awaits nothing; after start it completes
        /// only once both loops and the cleanup continuation have run.
        /// </summary>
        internal Task Running { get; set; } = Task.CompletedTask;

        public WebSocketTransport(IClientWebSocket webSocket, LogContext logContext, TimeSpan? receiveCancellationDelay = null)
        {
            _webSocket = webSocket;
            
            _webSocket.Options.Cookies = new System.Net.CookieContainer();

            // A zero keep-alive interval, so the socket options ask for no periodic pings.
            _webSocket.Options.KeepAliveInterval = TimeSpan.Zero;

            _transportCts = new CancellationTokenSource();
            _receiveCts = new CancellationTokenSource();
            // A null argument means the five-second default.
            _receiveCancellationDelay = receiveCancellationDelay ?? DefaultReceiveCancellationDelay;
            _logContext = logContext;
        }

        public override TransportType TransportType => TransportType.WebSocket;

        protected override async Task InternalStart(TransportRequest request, Channel<byte[], Job<byte[]>> channel,
            TransferMode requestedTransferMode, string connectionId, CancellationToken cancellationToken)
        {
            _channel = channel;
            _channel.Reader.Completion.AvoidUnobserved(_logContext);

            Mode = requestedTransferMode;
            _connectionId = connectionId;

            Log.Info(_logContext, $"ConnectionId {_connectionId}: Starting transport. Transfer mode: {requestedTransferMode}");

            // Must finish before the loops start, because both loops read the deflate settings
            // that Connect sets.
            await Connect(request, cancellationToken).ConfigureAwait(false);

            // Neither task is awaited here; each loop runs until its own end condition or until
            // the other cancels the transport token.
            var sendLoopTask = SendLoop();
            var receiveLoopTask = ReceiveLoop();

            // Passing CancellationToken.None and the default scheduler means the cleanup always
            // runs, whatever the loops' outcome. The continuation returns t itself, and Unwrap
            // makes Running end the same way t did, so awaiting Running rethrows a loop fault.
            Running = Task.WhenAll(sendLoopTask, receiveLoopTask).ContinueWith(t =>
            {
                _stopped = true;

                _webSocket.Dispose();

                if (t.IsFaulted)
                {
                    Log.Error(_logContext, $"ConnectionId {_connectionId}: Transport stopped.", t.Exception?.InnerException);

                    Exception faultedException = t.Exception?.InnerException;
                    // Only the first inner exception is used. A TransportException thrown by a
                    // loop passes through unchanged, any other exception is wrapped, and no
                    // exception gives a null argument to InvokeStopped.
                    var transportException = faultedException is TransportException transException
                        ? transException
                        : faultedException == null
                            ? null
                            : new TransportException("Communication failed", faultedException);

                    // TryComplete succeeds only if no one has completed the writer yet. When the
                    // receive loop has already completed it from a close frame, that close reason
                    // stands and Stopped is still raised here with the fault.
                    _channel.Writer.TryComplete();
                    InvokeStopped(transportException);
                }
                else
                {
                    Log.Info(_logContext, $"ConnectionId {_connectionId}: Transport stopped.");

                    // On a clean finish the writer is completed without an error, unless a close
                    // frame already completed it.
                    _channel.Writer.TryComplete();
                    InvokeStopped();
                }

                return t;
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap().WithAvoidUnobserved(_logContext);
        }

        private async Task Connect(TransportRequest request, CancellationToken cancellationToken)
        {
            Uri uri = request.GetUri();

            foreach (string subProtocol in request.SubProtocols)
            {
                _webSocket.Options.AddSubProtocol(subProtocol);
            }

            if (request.Proxy != null)
            {
                _webSocket.Options.Proxy = request.Proxy;
            }

            // Both extension names are offered in the handshake; what the server accepts is read
            // back after ConnectAsync.
            if (request.CompressionSettings.Enabled)
            {
                _webSocket.Options.AddExtension("permessage-deflate");
                _webSocket.Options.AddExtension("client_no_context_takeover");
            }

            try
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Connecting to {uri}");

                await _webSocket.ConnectAsync(uri, cancellationToken).ConfigureAwait(false);
           
                //determine compression settings
                var compressionRequested = _webSocket.CompressionMode == WebSocketCompressionMode.Compressed;
                // Context takeover is assumed unless the server echoes the matching no-takeover
                // flag. For example, if the server accepts only permessage-deflate, outgoing
                // takeover is true and ValidateOutgoingDeflateDataSettings then turns outgoing
                // compression off.
                var outgoingDataContextTakeover = compressionRequested && !_webSocket.Options.NegotiatedExtensions.Contains("client_no_context_takeover");
                var incomingDataContextTakeOver = compressionRequested && !_webSocket.Options.NegotiatedExtensions.Contains("server_no_context_takeover");
                
                _incomingDataDeflateSettings = new DeflateSettings(compressionRequested, incomingDataContextTakeOver);
                _outgoingDataDeflateSettings = new DeflateSettings(compressionRequested, outgoingDataContextTakeover, request.CompressionSettings.Policy);
                
                ValidateOutgoingDeflateDataSettings();

                Log.Info(_logContext, $"ConnectionId {_connectionId}: Connected to {uri}. Compression [incoming: {_incomingDataDeflateSettings.ToString()}, outgoing: {_outgoingDataDeflateSettings.ToString()}]");
            }
            catch (WebSocketNotAvailableException ex)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Connect to {uri} failed. Web socket connection not available.", ex);

                _webSocket.Dispose();

                throw new TransportNotAvailableException(TransportType.WebSocket, "Web socket connection not available", ex);
            }
            catch (WebSocketConnectTimeoutException ex)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Connect to {uri} failed. Web socket handshake timed out.", ex);

                _webSocket.Dispose();

                throw new TransportConnectTimeoutException(TransportType.WebSocket, "Web socket handshake timed out", ex);
            }
            catch (WebSocketException ex)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Connect to {uri} failed", ex);

                _webSocket.Dispose();

                throw new TransportConnectException(TransportType.WebSocket, "Connect to web socket failed", ex);
            }
            catch (Exception ex)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Connect to {uri} failed", ex);

                _webSocket.Dispose();

                throw new TransportException("Connect to web socket failed", ex);
            }
        }

        private void ValidateOutgoingDeflateDataSettings()
        {
            // The outgoing encoder keeps no compression context between messages, so settings that
            // would require context takeover fall back to uncompressed sending; incoming settings
            // are left unchanged.
            if (_outgoingDataDeflateSettings.Enabled && _outgoingDataDeflateSettings.ContextTakeover)
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Deflate compression with context takeover not supported for outgoing data. Server must negotiate \"client_no_context_takeover\" web-socket extensions. Outgoing data compression will be disabled.");
                _outgoingDataDeflateSettings = new DeflateSettings(false, false);
            }
        }

        public override async Task Stop(bool graceful)
        {
            if (_stopped)
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Transport already stopped");
                return;
            }

            Log.Info(_logContext, $"ConnectionId {_connectionId}: Transport stopping (graceful={graceful})");

            // Sends the close frame and schedules the cancellations first, which is what lets the
            // loops end so Running can complete.
            await CloseWebSocket(graceful).ConfigureAwait(false);

            try
            {
                // Faults are swallowed because the continuation has already reported them through
                // Stopped.
                await Running.ConfigureAwait(false);
            }
            catch
            {
                // ignored
            }
        }

        protected override string GetName()
        {
            return Name;
        }

        private async Task ReceiveLoop()
        {
            Log.Info(_logContext, $"ConnectionId {_connectionId}: Receive loop started");

            // The accumulator is told whether incoming deflate data keeps its context across
            // messages.
            var accumulator = new SelectiveDeflateMessageAccumulator(4096, _incomingDataDeflateSettings.ContextTakeover);
            
            // Channel writes use the transport token, not the receive token. After the transport
            // is cancelled, the loop can still read frames, such as the server's close reply,
            // until the receive token fires, but it drops any messages it completes.
            var token = _transportCts.Token;

            try
            {
                while (!_receiveCts.Token.IsCancellationRequested)
                {
                    ArraySegment<byte> buffer = accumulator.RentBuffer();
                    ExtWebSocketReceiveResult result = await _webSocket.ExtReceiveAsync(buffer, _receiveCts.Token).WithCancellation(_logContext, _receiveCts.Token).ConfigureAwait(false);

                    Log.Debug(_logContext, $"ConnectionId {_connectionId}: Frame received. Type: {result.MessageType}, size: {result.Count}, compressed: {result.IsCompressed}, EndOfMessage: {result.EndOfMessage}.");

                    // A close frame ends the loop. The writer is completed with null on a normal
                    // closure and with an exception otherwise, and the finally block then cancels
                    // the transport so the send loop stops too.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Log.Info(_logContext, $"ConnectionId {_connectionId}: Websocket closed by the server. Close status {result.CloseStatus}");

                        _channel.Writer.Complete(GetExceptionFromCloseStatus(result));
                        break;
                    }

                    InvokeReceiving();

                    // Frames of one message are gathered until EndOfMessage. For example, a
                    // message split over three frames passes the continue twice and produces one
                    // byte array on the third frame.
                    accumulator.Accumulate(buffer, result.Count, result.IsCompressed);

                    // The rented segment has been handed to the accumulator, so the local copy is
                    // cleared rather than kept.
                    buffer = default(ArraySegment<byte>);

                    if (!result.EndOfMessage) continue;
                    
                    byte[] message = accumulator.GetNextMessage(result.IsCompressed);

                    try
                    {
                        // Once the transport token is cancelled, completed messages are discarded
                        // instead of being written.
                        if (!token.IsCancellationRequested)
                        {
                            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Writing message to channel, Message size: {message.Length}");

                            await _channel.Writer.WritePayloadAsync(message, _logContext, token).ConfigureAwait(false);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Info(_logContext, $"ConnectionId {_connectionId}: Canceled writing message to channel");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Receive loop cancelled");
            }
            catch (WebSocketException e)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Receive loop failed", e);

                throw new TransportException($"ConnectionId {_connectionId}: Receive failed", e);
            }
            catch (Exception e)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Receive loop failed !!!UWP SPECIFIC BUG!!!", e);

                throw new TransportException($"ConnectionId {_connectionId}: Receive failed", e);
            }
            finally
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Receive loop stopped");

                accumulator.Dispose();
                
                // Cancelling here, whatever the reason the loop ended, stops the send loop's wait
                // on the channel.
                _transportCts.Cancel();
            }
        }

        private static TransportException GetExceptionFromCloseStatus(WebSocketReceiveResult result)
        {
            // NormalClosure maps to null, so Complete(null) marks a clean end; any other status,
            // for example ProtocolError, yields an exception naming that status.
            if (result.CloseStatus == WebSocketCloseStatus.NormalClosure)
                return null;

            return new TransportException($"Websocket closed with error: {result.CloseStatus}.");
        }

        private async Task SendLoop()
        {
            Log.Info(_logContext, $"ConnectionId {_connectionId}: Send loop started");

            // The message type and the encoder are chosen once, when the loop starts.
            WebSocketMessageType messageType = Mode == TransferMode.Binary
                ? WebSocketMessageType.Binary
                : WebSocketMessageType.Text;

            var token = _transportCts.Token;

            IMessageEncoder encoder = _outgoingDataDeflateSettings.Enabled
                    ? new DeflateMessageEncoder(_outgoingDataDeflateSettings.CompressionSettingsPolicy)
                    : (IMessageEncoder) new NoOpMessageEncoder();

            try
            {
                // The wait itself gets an uncancellable token; transport cancellation arrives
                // through WithCancellation as an OperationCanceledException, caught below. The
                // wait returns false once the writer is completed and the channel is drained.
                while (await _channel.Reader.WaitToReadAsync(new CancellationToken()).WithCancellation(_logContext, _transportCts.Token).ConfigureAwait(false))
                {
                    // Drains every job already queued before waiting again.
                    while (_channel.Reader.TryRead(out Job<byte[]> record))
                    {
                        Log.Debug(_logContext, $"ConnectionId {_connectionId}: Read message from channel, Payload size: {record.Payload.Length}");

                        InvokeSending();

                        try
                        {
                            // When Encode returns false, the raw payload is sent with the
                            // compressed flag off; either way each payload goes out as one
                            // complete message.
                            var success = encoder.Encode(record.Payload, out byte[] encodedMessage);
                            await _webSocket.SendAsync(new ArraySegment<byte>(success ? encodedMessage : record.Payload), messageType, endOfMessage: true, compressed: success, cancellationToken: token).ConfigureAwait(false);
                            // A job is completed only after SendAsync has returned.
                            record.TryComplete();
                        }
                        catch (OperationCanceledException)
                        {
                            Log.Info(_logContext, $"ConnectionId {_connectionId}: Send cancelled");
                            record.TryCancel();
                            await CloseWebSocket(graceful:true).ConfigureAwait(false);
                            return;
                        }
                        catch (InvalidOperationException e)
                        {
                            Log.Error(_logContext, $"ConnectionId {_connectionId}: Send failed", e);

                            var te = new TransportException($"Send failed", e);
                            record.TryFail(te);
                            throw te;
                        }
                        catch (WebSocketException e)
                        {
                            Log.Error(_logContext, $"ConnectionId {_connectionId}: Send failed", e);

                            var te = new TransportException($"Send failed", e);
                            record.TryFail(te);
                            await CloseWebSocket(graceful:false).ConfigureAwait(false);
                            throw te;
                        }
                        catch (Exception e)
                        {
                            Log.Error(_logContext, $"ConnectionId {_connectionId}: Send failed !!!UWP SPECIFIC BUG!!!", e);
                            var te = new TransportException($"Send failed", e);
                            record.TryFail(te);
                            await CloseWebSocket(graceful:false).ConfigureAwait(false);
                            throw te;
                        }
                    }
                }

                // Awaiting Completion rethrows the error the writer was completed with, for
                // example the exception from a close frame with an error status. That exception is
                // not an OperationCanceledException, so it leaves the loop, skips the close below
                // and faults Running.
                await _channel.Reader.Completion.ConfigureAwait(false);
                
                await CloseWebSocket(graceful:true).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Send loop cancelled");
            }
            finally
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Send loop stopped");

                // A graceful trigger, so the receive loop may keep reading for the delay, which by
                // default is five seconds.
                TriggerCancel(true);
            }
        }

        /// <summary>
        /// Sends only the close frame for this side and does not wait for the server's reply; the
        /// receive loop reads that reply. Close failures are logged but never rethrown, and the
        /// finally block runs the cancellations even when the close is skipped.
        /// </summary>
        private async Task CloseWebSocket(bool graceful)
        {
            try
            {
                WebSocketState state = _webSocket.State;
                Log.Debug(_logContext, $"ConnectionId {_connectionId}: Closing WebSocket. State: {state}");

                // A socket that is already Closed or Aborted gets no close frame.
                if (state != WebSocketState.Closed && state != WebSocketState.Aborted)
                {
                    var firstCall = Interlocked.CompareExchange(ref _closeOutputCalled, 1, 0) == 0;
                    
                    if (!firstCall)
                    {
                        Log.Info(_logContext, $"ConnectionId {_connectionId}: WebSocket.CloseOutputAsync already called. Skipping...");
                        return;
                    }
                    
                    Log.Info(_logContext, $"ConnectionId {_connectionId}: Closing WebSocket. Current state {state}");

                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                }
                else
                {
                    Log.Debug(_logContext, $"ConnectionId {_connectionId}: Closed already");
                }
            }
            catch (InvalidOperationException)
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Socket already closed");
            }
            catch (System.IO.IOException)
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Socket already closed");
            }
            catch (OperationCanceledException)
            {
                Log.Info(_logContext, $"ConnectionId {_connectionId}: Socket already closed");
            }
            catch (WebSocketException e)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Closing webSocket failed", e);
            }
            finally
            {
                TriggerCancel(graceful);
            }
        }

        private void TriggerCancel(bool graceful)
        {
            if (graceful)
            {
                // CancelAfter schedules the receive cancellation for later; if the source has
                // already been cancelled at once, this has no further effect.
                _receiveCts.CancelAfter(_receiveCancellationDelay);
            }
            else
            {
                _receiveCts.Cancel();
            }
            // The transport token is always cancelled at once, whether or not the close is
            // graceful.
            _transportCts.Cancel();
        }
    }
}
