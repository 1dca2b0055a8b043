/*
 * Runs one client WebSocket connection. ConnectAsync performs the HTTP upgrade handshake through a
 * client from a factory, and once that succeeds, frames are read and written directly on the
 * stream of the socket that the handshake response carries. A single volatile integer holds the
 * connection state. Every transition except the final write of Disposed goes through
 * Interlocked.CompareExchange, so when connect, close and dispose calls race, exactly one of them
 * wins. Reads and writes are serialized separately by two one-slot semaphores, so one receive and
 * one send can run at the same time. Socket and protocol failures move the state to Failed or
 * Closed, and a Closed instance can connect again with a fresh close token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using WebSockets.Core;
using WebSockets.Sockets;

namespace WebSockets
{
    public sealed class ClientWebSocket : IClientWebSocket, IDisposable
    {
        /// <summary>
        /// Passed to MakeCloseFrame for the close frame that DisconnectAsync builds; all other
        /// frames are written by a FrameWriter flagged as a client.
        /// </summary>
        private const bool MaskFrames = true; // always set to true

        /// <summary>
        /// State and StateToStateName cast these values straight to WebSocketState, so each one
        /// must equal the enum member of the same name; None (0) is also the value a new instance's
        /// _state starts with.
        /// </summary>
        private const int StateNone = 0;
        private const int StateConnecting = 1;
        private const int StateOpen = 2;
        private const int StateDisconnecting = 3;
        private const int StateClosed = 4;
        private const int StateFailed = 5;
        private const int StateDisposed = 6;

        private static readonly ILogger Log = LogManager.GetLogger("ClientWebSocket");

        /// <summary>
        /// Handed to the handshake when the caller passes null headers; all instances share this
        /// one dictionary, so nothing may add to it.
        /// </summary>
        private static readonly Dictionary<string, string> EmptyAdditionalHeaders = new Dictionary<string, string>(capacity: 0);

        /// <summary>
        /// Called again on every handshake, while the hash and random factories are called only
        /// once, in the constructor.
        /// </summary>
        private readonly Func<ICustomHttpClient> _handshakeClientFactory;
        private readonly IWebSocketSecuritySettings _securitySettings;
        private readonly IWebSocketRandom _random;
        private readonly ISHA1Hash _sha1Hash;
        private readonly FrameReader _frameReader = new FrameReader();
        private readonly FrameWriter _frameWriter = new FrameWriter {IsClient = true};
        /// <summary>
        /// One-slot locks. The read lock allows one receive at a time, and the write lock allows
        /// one send or one whole multi-frame message at a time, so other frames from this instance
        /// never land between the fragments of a message.
        /// </summary>
        private readonly SemaphoreSlim _readSemaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        private readonly SemaphoreSlim _writeSemaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        /// <summary>
        /// Close cancels this source, so a DisconnectAsync still waiting for the write lock gives
        /// up. ConnectAsync replaces it when starting again from Closed, because a cancelled source
        /// cannot be reset.
        /// </summary>
        private CancellationTokenSource _closeCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set by a successful handshake. The socket in its response supplies the stream for every
        /// frame read and write, and a new handshake disposes the previous one before replacing it.
        /// </summary>
        private WebSocketHandshakeResponseInfo _responseInfo;
        private Uri _uri;
        /// <summary>
        /// Holds one of the State constants. It is volatile so that the plain reads in the Is*
        /// properties and in the Ensure* checks see the latest value another thread wrote.
        /// </summary>
        private volatile int _state;

        /// <summary>
        /// The hash and random factories are called once here, and their results are kept for the
        /// instance's lifetime and disposed with it. The handshake factory is stored and called on
        /// each connect, and securitySettings is stored as given and read during each handshake.
        /// </summary>
        public ClientWebSocket(Func<ISHA1Hash> sha1HashFactory, Func<ICustomHttpClient> handshakeClientFactory, Func<IWebSocketRandom> randomFactory, IWebSocketSecuritySettings securitySettings)
        {
            if (sha1HashFactory == null)
            {
                throw new ArgumentNullException("sha1HashFactory");
            }

            if (handshakeClientFactory == null)
            {
                throw new ArgumentNullException("handshakeClientFactory");
            }

            if (randomFactory == null)
            {
                throw new ArgumentNullException("randomFactory");
            }

            _sha1Hash = sha1HashFactory();
            _handshakeClientFactory = handshakeClientFactory;
            _securitySettings = securitySettings;
            _random = randomFactory();
        }

        public Uri RemoteUri
        {
            [DebuggerStepThrough]
            get { return _uri; }
        }

        public WebSocketState State
        {
            [DebuggerStepThrough]
            get { return (WebSocketState) _state; }
        }

        public bool IsConnecting
        {
            [DebuggerStepThrough]
            get { return _state == StateConnecting; }
        }

        public bool IsClosed
        {
            [DebuggerStepThrough]
            get { return _state == StateClosed; }
        }

        public bool IsOpen
        {
            [DebuggerStepThrough]
            get { return _state == StateOpen; }
        }

        private bool IsDisposed
        {
            [DebuggerStepThrough]
            get { return _state == StateDisposed; }
        }

        /// <summary>
        /// Valid only after a handshake has set _responseInfo; the receive and send paths reach it
        /// only after their state checks pass.
        /// </summary>
        ISocket UnderlyingSocket
        {
            [DebuggerStepThrough]
            get { return _responseInfo.Response.Socket; }
        }

        /// <summary>
        /// Builds the URI from host, port and secure through WebSocketUriUtils, then forwards it
        /// with the headers and token to the URI overload.
        /// </summary>
        public async Task ConnectAsync(string host, int port, bool secure = false, Dictionary<string, string> additionalHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var uri = WebSocketUriUtils.GetWebSocketUri(host, port, secure);
            await ConnectAsync(uri, additionalHeaders, cancellationToken);
        }

        public async Task ConnectAsync(Uri uri, IReadOnlyDictionary<string, string> additionalHeaders, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            // None or Closed moves atomically to Connecting, so the later Connecting-to-Open
            // exchange succeeds after the handshake. Close cancelled the close token, so a
            // reconnect from Closed takes a fresh one.
            var previousState = Interlocked.CompareExchange(ref _state, StateConnecting, StateNone);
            // The first exchange matches only None, so Closed needs an exchange of its own. If
            // another caller moved the state in between, previousState holds that state and the
            // switch rejects it. Example: from Closed, two callers race; one gets Closed back and
            // connects, and the other gets Connecting back and fails with "already connecting".
            if (previousState == StateClosed)
            {
                previousState = Interlocked.CompareExchange(ref _state, StateConnecting, StateClosed);
                if (previousState == StateClosed)
                {
                    _closeCancellationTokenSource.Dispose();
                    _closeCancellationTokenSource = new CancellationTokenSource();
                }
            }
            additionalHeaders = additionalHeaders ?? EmptyAdditionalHeaders;
            Log.Info("Connecting to " + uri);

            switch (previousState)
            {
                case StateNone:
                case StateClosed:
                    try
                    {
                        await HandshakeAsync(uri, additionalHeaders, cancellationToken);
                    }
                    catch (Exception)
                    {
                        // The state goes back to None only if it is still Connecting. If a
                        // handshake client failure has already called Close, the state stays
                        // Closed, and a later ConnectAsync starts from Closed.
                        Interlocked.CompareExchange(ref _state, StateNone, StateConnecting);
                        throw;
                    }
                    break;
                case StateDisposed:
                    throw new ObjectDisposedException("ClientWebSocket");
                case StateOpen:
                    throw OnWebSocketException("Web Socket is already in open state");
                case StateConnecting:
                    throw OnWebSocketException("Web Socket is already connecting");
                case StateDisconnecting:
                    throw OnWebSocketException("Web Socket is still disconnecting");
            }

            // Written after the handshake case has completed, so RemoteUri keeps its old value
            // when connecting throws.
            _uri = uri;
        }

        /// <summary>
        /// Holds the read lock for the whole frame, so concurrent callers each get whole frames,
        /// one after another. The state check runs inside the lock, after any wait, so it sees the
        /// state as it is when reading starts.
        /// </summary>
        public async Task<Frame> ReceiveFrameAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            Log.Trace("ReceiveFrame: Taking read semaphore");
            using (await _readSemaphore.LockAsync(cancellationToken))
            {
                Log.Trace("ReceiveFrame: Took read semaphore");
                EnsureOpenForReceive();
                return await ReceiveFrameInternalAsync(cancellationToken);
            }
        }

        /// <summary>
        /// A null frame is rejected before waiting for the lock. The state is checked only once the
        /// write lock is held.
        /// </summary>
        public async Task SendFrameAsync(Frame frame, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            Log.Trace("SendFrame: Taking write semaphore");
            using (await _writeSemaphore.LockAsync(cancellationToken))
            {
                Log.Trace("SendFrame: Took write semaphore");
                EnsureOpenForSend();
                await SendFrameInternalAsync(frame, first: true, cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// The frames are validated before the lock is taken. The write lock is then held across
        /// all of them, and the state is checked again before each frame, so a Close between frames
        /// stops the rest. cancelNextFrameToken is checked only after a frame is written. Example:
        /// with 3 frames and the token cancelled during frame 2, frame 2 completes and the loop
        /// throws before frame 3.
        /// </summary>
        public async Task SendMultipleFramesAsync(Frame[] frames, CancellationToken cancellationToken = default(CancellationToken), CancellationToken cancelNextFrameToken = default(CancellationToken))
        {
            FrameHelper.ValidateFragmentedMessage(frames);

            Log.Trace("SendMultipleFrames: Taking write semaphore");
            using (await _writeSemaphore.LockAsync(cancellationToken))
            {
                Log.Trace("SendMultipleFrames: Took write semaphore");
                Log.Debug(String.Format("Sending {0} frames", frames.Length.ToString()));

                for (int i = 0; i < frames.Length; i++)
                {
                    EnsureOpenForSend();
                    await SendFrameInternalAsync(frames[i], i == 0, cancellationToken);
                    cancelNextFrameToken.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// The close frame is built before the state changes, so a bad status or payload throws
        /// without touching the state. Only Open moves to Disconnecting and sends the frame, and
        /// Disposed throws. Any other state returns without sending. The state then stays
        /// Disconnecting, where receiving is still allowed.
        /// </summary>
        public async Task DisconnectAsync(WebSocketCloseStatus? closeStatus = null, ArraySegment<byte> reasonPayload = default(ArraySegment<byte>), CancellationToken cancellationToken = default(CancellationToken))
        {
            var closeFrame = FrameHelper.MakeCloseFrame(closeStatus, reasonPayload, MaskFrames);
            var previousState = Interlocked.CompareExchange(ref _state, StateDisconnecting, StateOpen);

            if (previousState == StateDisposed)
            {
                throw new ObjectDisposedException("ClientWebSocket");
            }

            if (previousState == StateOpen)
            {
                Log.Info("Disconnecting");
                await SendFrameWithCloseCancellationInternal(closeFrame, cancellationToken);
            }
        }

        public void Close()
        {
            Close(fail: false);
        }

        /// <summary>
        /// Protocol errors mark the connection Failed before rethrowing. Socket errors are wrapped,
        /// and OnUnderlyingSocketException decides whether to close first.
        /// </summary>
        private async Task<Frame> ReceiveFrameInternalAsync(CancellationToken cancellationToken)
        {
            try
            {
                Log.Debug("Waiting for incomming frame");
                var frameTask = _frameReader.ReadFrameAsync(UnderlyingSocket.Stream, cancellationToken);
                // The read is raced against a task tied to the token, so cancelling the token can
                // end the wait even if the reader does not observe it. Awaiting canceledTask then
                // passes its outcome up in place of a frame.
                var canceledTask = TaskUtils.CanceledFromCancellationToken(cancellationToken, null);

                var completedTask = await Task.WhenAny(frameTask, canceledTask);
                if (completedTask == canceledTask)
                {
                    await canceledTask;
                }

                var frame = await frameTask;
                Log.Info("Received frame: " + frame);
                return frame;
            }
            catch (WebSocketProtocolException ex)
            {
                Log.Error("Received frame format invalid", ex);
                CloseOnFail();
                throw;
            }
            catch (CustomSocketException ex)
            {
                throw OnUnderlyingSocketException(ex);
            }
        }

        /// <summary>
        /// Uses the same race as receiving. Unwrap awaits whichever finished first, the write or
        /// the token's task, so that task's exception or cancellation reaches the caller.
        /// </summary>
        private async Task SendFrameInternalAsync(Frame frame, bool first, CancellationToken cancellationToken)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            try
            {
                Log.Info("Sending frame: " + frame);
                await Task.WhenAny(
                    _frameWriter.WriteFrameAsync(UnderlyingSocket.Stream, frame, cancellationToken),
                    TaskUtils.CanceledFromCancellationToken(cancellationToken, null)).Unwrap();
                Log.Debug("Frame sent");
            }
            catch (WebSocketProtocolException ex)
            {
                Log.Error("Outgoing message has invalid format", ex);
                // A failure on a message's first frame is marked OperationFailed. On a later
                // frame, SendMultipleFramesAsync has already written the earlier fragments of the
                // same message, so the failure is marked MustClose.
                ex.Severity = first ? WebSocketExceptionSeverity.OperationFailed : WebSocketExceptionSeverity.MustClose;
                throw;
            }
            catch (CustomSocketException ex)
            {
                throw OnUnderlyingSocketException(ex);
            }
        }

        /// <summary>
        /// Marks the connection Failed only when the socket exception carries an error code other
        /// than Success. With no code, or with Success, the state is left as it is. Either way it
        /// returns a wrapping exception for the caller to throw.
        /// </summary>
        private Exception OnUnderlyingSocketException(CustomSocketException customSocketException)
        {
            if (customSocketException.Error.HasValue)
            {
                if (customSocketException.Error.Value == SocketError.Success)
                {
                    Log.Warn("CustomSocketException was thrown, but SocketError is Success");
                }
                else
                {
                    CloseOnFail();
                }
            }

            return new WebSocketUnderlyingConnectionException(
                String.Format("Error occured in underlying TCP connection: {0}", customSocketException.Message),
                customSocketException);
        }

        /// <summary>
        /// Used only in error messages; a value outside the enum gives "Unknown".
        /// </summary>
        private static string StateToStateName(int state)
        {
            switch ((WebSocketState) state)
            {
                case WebSocketState.Closed:
                    return "Closed";
                case WebSocketState.Connecting:
                    return "Connecting";
                case WebSocketState.Disconnecting:
                    return "Disconnecting";
                case WebSocketState.Disposed:
                    return "Disposed";
                case WebSocketState.Failed:
                    return "Failed";
                case WebSocketState.None:
                    return "None";
                case WebSocketState.Open:
                    return "Open";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Disconnecting is accepted here but not for sending, so frames such as the peer's reply
        /// to a close can still be read after DisconnectAsync has sent its close frame.
        /// </summary>
        private void EnsureOpenForReceive()
        {
            var state = _state;
            switch (state)
            {
                case StateOpen:
                case StateDisconnecting:
                    return;
                case StateDisposed:
                    throw new ObjectDisposedException("ClientWebSocket");
                case StateClosed:
                case StateFailed:
                default:
                    throw OnWebSocketException("Web Socket not in open state, current state: " + StateToStateName(state));
            }
        }

        /// <summary>
        /// Only Open allows sending. DisconnectAsync sends its close frame through
        /// SendFrameWithCloseCancellationInternal, which skips this check because by then the state
        /// is already Disconnecting.
        /// </summary>
        private void EnsureOpenForSend()
        {
            var state = _state;
            switch (state)
            {
                case StateOpen:
                    return;
                case StateDisposed:
                    throw new ObjectDisposedException("ClientWebSocket");
                default:
                    throw OnWebSocketException("Web Socket not in open state, current state: " + StateToStateName(state));
            }
        }

        /// <summary>
        /// On any error, the inner catch disposes the response and the response info created in
        /// this attempt. The outer catches then mark the failure MustForceClose; HTTP client
        /// failures also run Close and are wrapped in a WebSocketException. Other exception types
        /// pass through unchanged.
        /// </summary>
        private async Task HandshakeAsync(Uri uri, IReadOnlyDictionary<string, string> additionalHeaders, CancellationToken cancellationToken = default(CancellationToken))
        {
            HttpResponse response = null;
            WebSocketHandshakeResponseInfo responseInfo = null;
            try
            {
                try
                {
                    var handshakeClient = GetHandshakeClient();
                    var request = CreateWebSocketHandshakeRequest(uri, additionalHeaders);

                    Log.Trace("Validating handshake request");
                    request.ValidateHandshakeRequest();

                    Log.Info("Making WebSocket handshake request: " + Environment.NewLine + request);
                    response = await handshakeClient.GetResponseAsync(request, _securitySettings.NegotiationProtocols, cancellationToken);
                    Log.Info("Got response to handshake request: " + Environment.NewLine + response);

                    Log.Info("Validating handshake response");
                    VerifyUnderlyingSocket(response.Socket);
                    responseInfo = new WebSocketHandshakeResponseInfo(response, _sha1Hash);
                    responseInfo.ValidateHandshakeResponse(request);
                    // The old response info is disposed and replaced before the state turns Open,
                    // so by the time other callers see Open, UnderlyingSocket points at the new
                    // socket.
                    _responseInfo?.Dispose();
                    _responseInfo = responseInfo;

                    // Fails when Close or Dispose changed the state while the handshake was in
                    // flight; the connection is then not opened.
                    if (Interlocked.CompareExchange(ref _state, StateOpen, StateConnecting) != StateConnecting)
                    {
                        throw new ObjectDisposedException("ClientWebSocket", "Web Socket was disposed during handshake");
                    }
                }
                catch (Exception)
                {
                    responseInfo?.Dispose();
                    response?.Dispose();
                    throw;
                }
            }
            catch (CustomHttpClientException ex)
            {
                // Close moves Connecting to Closed, so the reset to None in ConnectAsync no longer
                // matches and the instance stays Closed.
                Close();
                throw new WebSocketException("Handshake failed: " + ex.Message, ex)
                {
                    Severity = WebSocketExceptionSeverity.MustForceClose
                };
            }
            catch (WebSocketException ex)
            {
                ex.Severity = WebSocketExceptionSeverity.MustForceClose;
                throw;
            }
        }

        private ICustomHttpClient GetHandshakeClient()
        {
            var handshakeClient = _handshakeClientFactory();
            if (handshakeClient == null)
            {
                throw new WebSocketException("Handshake factory method returned null reference");
            }
            return handshakeClient;
        }

        private static Exception OnWebSocketException(string message)
        {
            Log.Error("Web Socket error occured: " + message);
            return new WebSocketException(message);
        }

        /// <summary>
        /// Rejects a null socket, or a stream that cannot both read and write, since frames travel
        /// both ways over this one stream.
        /// </summary>
        private static void VerifyUnderlyingSocket(ISocket socket)
        {
            if (socket == null)
            {
                throw new WebSocketException("Can't get underlying socket stream");
            }

            if (!socket.Stream.CanRead || !socket.Stream.CanWrite)
            {
                throw new WebSocketException("Underlying socket stream should be readable and writable");
            }
        }

        /// <summary>
        /// Each handshake draws 16 new random bytes from the instance's random source for the
        /// request key.
        /// </summary>
        private WebSocketHandshakeRequest CreateWebSocketHandshakeRequest(Uri uri, IReadOnlyDictionary<string, string> additionalHeaders)
        {
            return new WebSocketHandshakeRequest(uri, additionalHeaders)
            {
                RandomKeyBytes = _random.NextRandomKeyBytes(16)
            };
        }

        /// <summary>
        /// The linked token fires when either the caller's token or the close token does, but it
        /// guards only the wait for the write lock. The write itself receives the caller's token.
        /// </summary>
        private async Task SendFrameWithCloseCancellationInternal(Frame frame, CancellationToken cancellationToken)
        {
            using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _closeCancellationTokenSource.Token))
            {
                Log.Debug("SendFrameWithDisposeCancellationInternal: Taking write semaphore");
                using (await _writeSemaphore.LockAsync(linkedTokenSource.Token))
                {
                    Log.Debug("SendFrameWithDisposeCancellationInternal: Took write semaphore");
                    await SendFrameInternalAsync(frame, first: true, cancellationToken: cancellationToken);
                }
            }
        }

        /// <summary>
        /// Example: with the state Open and fail true, the exchange from Open to Failed succeeds at
        /// once. If another thread moved Open to Disconnecting first, the exchange returns
        /// Disconnecting and the loop retries from there. Failed does not end the loop's condition,
        /// so a later Close(false) turns Failed into Closed.
        /// </summary>
        private void Close(bool fail)
        {
            // Early check, then an atomic set that never leaves Disposed or Closed: racing callers
            // may both cancel; CancelSafe lets the cancel run more than once.
            if (IsDisposed || IsClosed)
            {
                return;
            }

            Log.Trace("Closing");
            _closeCancellationTokenSource.CancelSafe();
            var state = _state;
            while (state != StateDisposed && state != StateClosed)
            {
                var previous = Interlocked.CompareExchange(ref _state, fail ? StateFailed : StateClosed, state);
                if (previous == state)
                {
                    break;
                }
                state = previous;
            }
            Log.Trace("Closed");
        }

        private void CloseOnFail()
        {
            Close(fail: true);
        }

        /// <summary>
        /// Close runs first, so waits tied to the close token are cancelled. Disposed is then
        /// written without an exchange, overriding any state, and the semaphores, token source and
        /// owned objects are disposed after that. Any call after the first returns early.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (IsDisposed)
                {
                    return;
                }

                Log.Trace("Disposing");
                Close();
                _state = StateDisposed;

                _readSemaphore.Dispose();
                _writeSemaphore.Dispose();
                _closeCancellationTokenSource.Dispose();
                _frameWriter.Dispose();
                _sha1Hash.DisposeIfDisposable();
                _random.DisposeIfDisposable();
                _responseInfo?.Dispose();
                Log.Trace("Disposed");
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Reachable only through the interface, so callers need an IDisposable reference or a
        /// using statement.
        /// </summary>
        [DebuggerStepThrough]
        void IDisposable.Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion
    }
}
