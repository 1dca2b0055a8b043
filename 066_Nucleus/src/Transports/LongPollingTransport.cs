using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Channels;
using Nucleus.Logging;
using Nucleus.Extensions;

namespace Nucleus.Transports
{
    /// <summary>
    /// A client transport that uses HTTP long polling
    /// </summary>
    public class LongPollingTransport : TransportBase
    {
        /// <summary>
        /// Long polling transport name
        /// </summary>
        private const string Name = "long-polling";

        /// <summary>
        /// Long polling timeout ms context key.
        /// </summary>
        private const string PollingTimeoutMsKey = "getPollingTimeoutMs";

        /// <summary>
        /// Request Id context key.
        /// </summary>
        private const string RequestIdKey = "requestId";

        /// <summary>
        /// Default timeout for the long polling operation.
        /// </summary>
        private const int DefaultPollingTimeoutMs = 10 * 1000; // 10s

        /// <summary>
        /// Initial request ID.
        /// </summary>
        private const int InitialRequestId = 1;

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("LongPollingTransport");

        /// <summary>
        /// Context.
        /// </summary>
        private readonly NucleusContext _context;

        /// <summary>
        /// HTTP handler for the long polling GET requests.
        /// </summary>
        private readonly HttpClientHandler _pollHandler;

        /// <summary>
        /// HTTP handler for the POST requests.
        /// </summary>
        private readonly HttpClientHandler _sendHandler;

        /// <summary>
        /// Transport cancellation source.
        /// </summary>
        private readonly CancellationTokenSource _transportCts;

        /// <summary>
        /// Non graceful cancellation source.
        /// </summary>
        private readonly CancellationTokenSource _nonGracefulStopCts;

        /// <summary>
        /// Log context.
        /// </summary>
        private readonly LogContext _logContext;

        /// <summary>
        /// Channel to the connection.
        /// </summary>
        private Channel<byte[], Job<byte[]>> _channel;

        /// <summary>
        /// Connection identifier.
        /// </summary>
        private string _connectionId;

        /// <summary>
        /// Receiver poll timeout.
        /// </summary>
        private int _receiverTimeout;

        /// <summary>
        /// Task that signals the confirmation from the long poll loop that a connection has been stablished.
        /// </summary>
        private TaskCompletionSource<bool> _pingCompletionSource;

        /// <summary>
        /// Request id to use in polling requests.
        /// </summary>
        internal int RequestId;

        /// <summary>
        /// Cancellation token source for the long polling timeout.
        /// </summary>
        internal CancellationTokenSource TimeoutCts;

        /// <summary>
        /// Gets the receiver poll timeout.
        /// </summary>
        private TimeSpan ReceiverTimeout
        {
            get
            {
                // Zero means not yet loaded, so settings are read once and then cached; a
                // configured value of 0 would trigger a new lookup on every poll.
                if (_receiverTimeout == 0)
                {
                    _receiverTimeout = this.GetReceiverTimeoutInterval();
                }
                return TimeSpan.FromMilliseconds(_receiverTimeout);
            }
        }

        /// <summary>
        /// Gets the current transfer mode.
        /// </summary>
        public override TransferMode Mode { get; protected set; } = TransferMode.Binary;

        /// <summary>
        /// Gets the task that completes when the long poll transport stops processing.
        /// </summary>
        internal Task Running { get; set; } = Task.CompletedTask;

        /// <summary>
        /// Instantiates a new instance of the <see cref="LongPollingTransport"/> class.
        /// </summary>
        /// <param name="context">Nucleus Context.</param>
        /// <param name="logContext">Log context.</param>
        /// <param name="pollHandler">HTTP Handler for polling. If not set the default long polling transport handler is created.</param>
        /// <param name="sendHandler">HTTP Handler for sending. If not set the polling handler is reused.</param>
        public LongPollingTransport(NucleusContext context, LogContext logContext, HttpClientHandler pollHandler = null, HttpClientHandler sendHandler = null)
        {
            _context = context;
            _pollHandler = pollHandler ?? CreateDefaultMessageHandler();
            // With no send handler given, POSTs share the poll handler, and with it any cookie
            // container.
            _sendHandler = sendHandler ?? _pollHandler;
            _transportCts = new CancellationTokenSource();
            _nonGracefulStopCts = new CancellationTokenSource();
            _logContext = logContext;
            // The request id is kept in the context so a new transport on the same context carries
            // on the sequence instead of starting again at 1.
            RequestId = context.GetValueOrDefault<int>(RequestIdKey, InitialRequestId);
        }

        /// <summary>
        /// Gets the transport type.
        /// </summary>
        public override TransportType TransportType => TransportType.HttpLongPolling;

        /// <summary>
        /// Starts the transport and connects to the url and pipes messages into the channel.
        /// </summary>
        /// <param name="request">Transport request.</param>
        /// <param name="channel">Transport channel.</param>
        /// <param name="requestedTransferMode">Transfer mode requested for the transport to operate.</param>
        /// <param name="connectionId">Connection id.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A <see cref="Task"/> representing the connecting operation.</returns>
        protected override Task InternalStart(TransportRequest request,
            Channel<byte[], Job<byte[]>> channel,
            TransferMode requestedTransferMode,
            string connectionId,
            CancellationToken cancellationToken)
        {
            _channel = channel;
            _channel.Reader.Completion.AvoidUnobserved(_logContext);
            this.Mode = requestedTransferMode;
            _connectionId = connectionId;
            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Starting transport. Transfer mode: {requestedTransferMode}");
            if (request.Proxy != null)
            {
                // The send handler gets its own proxy setting only when it is a different
                // instance.
                _pollHandler.Proxy = request.Proxy;
                if (!ReferenceEquals(_pollHandler, _sendHandler))
                {
                    _sendHandler.Proxy = request.Proxy;
                }
            }
            // Continuations run asynchronously so that completing the start task from inside a
            // loop does not run caller code on that loop's thread.
            _pingCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            Task sendTask = SendLoop(request.GetUri());
            Task pollTask = PollLoop(request.GetUri());

            // Once both loops have finished, the handlers are disposed, with a shared handler
            // disposed only once, the channel writer is completed unless a Close frame already
            // completed it, and the Stopped event is raised.
            Running = Task.WhenAll(sendTask, pollTask).ContinueWith(t =>
            {
                _pollHandler.Dispose();
                if (!ReferenceEquals(_pollHandler, _sendHandler))
                {
                    _sendHandler.Dispose();
                }
                if (t.IsFaulted)
                {
                    var ex = t.Exception?.InnerException;
                    // If the connection was never established, the failure has already reached the
                    // caller through the start task, so it is not reported again as a stop.
                    if (ex is TransportConnectException && _pingCompletionSource.Task.IsFaulted)
                    {
                        return Task.CompletedTask;
                    }
                    var transportException = ex == null || ex is TransportException
                        ? (TransportException)ex
                        : new TransportException("Communication failed", ex);
                    Log.Error(_logContext, $"ConnectionId {_connectionId}: Transport stopped.", ex);
                    _channel.Writer.TryComplete();
                    InvokeStopped(transportException);
                }
                else
                {
                    Log.Debug(_logContext, $"ConnectionId {_connectionId}: Transport stopped.");
                    _channel.Writer.TryComplete();
                    InvokeStopped();
                }
                return t;
            }).Unwrap().WithAvoidUnobserved(_logContext);
            // Start completes on the first server response from either loop, or faults if both
            // loops end without one.
            return _pingCompletionSource.Task;
        }

        /// <summary>
        /// Stops the transport.
        /// </summary>
        /// <param name="graceful">Indicates if the stop should be graceful. A graceful stop waits for any pending sends to
        /// be completed while a ungraceful stop does not wait.</param>
        /// <returns>A <see cref="Task"/> representing the stopping operation.</returns>
        public override async Task Stop(bool graceful)
        {
            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Transport stopping (graceful = {graceful})");
            // A non-graceful stop also aborts in-flight HTTP requests; a graceful one only cancels
            // waiting, so a POST that has started can still finish.
            if (!graceful)
            {
                _nonGracefulStopCts.Cancel();
            }
            _transportCts.Cancel();
            // Wait for the transport to actually close. A client can use this to wait for the long poll to end the current call.
            try
            {
                // Lets the caller wait until any in-flight poll has returned and the handlers have
                // been disposed.
                await Running.ConfigureAwait(false);
            }
            catch
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Gets the long poll transport name.
        /// </summary>
        /// <returns>The transport name.</returns>
        protected override string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Creates the default client handler for poll requests, with its own cookie container where the platform supports it.
        /// </summary>
        private static HttpClientHandler CreateDefaultMessageHandler()
        {
            var handler = new HttpClientHandler();
            try
            {
                // A separate cookie container keeps cookies set by the server for this
                // connection's requests.
                handler.CookieContainer = new CookieContainer();
            }
            catch (PlatformNotSupportedException)
            {
                // Browsers don't support cookies and throw PlatformNotSupportedException, which is expected.
            }
            return handler;
        }

        /// <summary>
        /// Executes an infinite loop that sends GET requests until the transport is stopped or an error is detected.
        /// </summary>
        /// <param name="pollUri">Poll request URI.</param>
        /// <returns>The task representing the send job.</returns>
        private async Task PollLoop(Uri pollUri)
        {
            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Poll loop started. Url: {pollUri}");
            try
            {
                var uriBuilder = new UriBuilder(pollUri);
                var queryPart = uriBuilder.Query;
                if (queryPart.Length > 0
                    && queryPart.StartsWith("?"))
                {
                    queryPart = queryPart.Substring(1);
                }
                while (!_transportCts.Token.IsCancellationRequested)
                {
                    // A new timeout source is made for each poll so that every GET gets the full
                    // receiver timeout; a timeout only ends that one poll, and the loop starts a
                    // new one.
                    TimeoutCts = new CancellationTokenSource(this.ReceiverTimeout);
                    try
                    {
                        byte[] payload = null;
                        using (var client = new HttpClient(_pollHandler, false))
                        {
                            var appendQueryPart = queryPart;
                            if (appendQueryPart.Length > 0)
                            {
                                appendQueryPart += "&";
                            }
                            // The request id is appended to whatever query the URI already has, so
                            // the server can tell a new poll from a repeat of the last one.
                            uriBuilder.Query = $"{appendQueryPart}rid={this.RequestId}";

                            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Poll request {uriBuilder.Uri}");
                            var request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
                            // A poll ends on transport stop, on the per-poll timeout, or on a
                            // non-graceful stop, whichever comes first.
                            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(_transportCts.Token, TimeoutCts.Token, _nonGracefulStopCts.Token))
                            {
                                var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false);
                                // The first response of any status counts as the connection being
                                // established, so the start task completes before the status is
                                // checked.
                                _pingCompletionSource.TrySetResult(true);
                                response.EnsureSuccessStatusCode();
                                this.InvokeReceiving();

                                Log.Debug(_logContext, $"ConnectionId {_connectionId}: Successful poll response");
                                // A missing Content-Length header gives null, which is not 0, so
                                // that response is read as a body.
                                if (response.Content.Headers.ContentLength == 0)
                                {
                                    // 0-byte 200 indicates no content (=> no messages) and a new poll
                                    this.IncrementRequestId();
                                    continue;
                                }
                                payload = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            }
                        }
                        foreach (var message in PayloadToMessages(payload))
                        {
                            // A Close frame completes the channel and ends the loop at once; the
                            // request id is not advanced and any frames after it are not read.
                            if (message.FrameType == PayloadFrameType.Close)
                            {
                                Log.Info(_logContext, $"ConnectionId {_connectionId}: Polling closed by the server. Close status {message.Reason}");
                                _channel.Writer.Complete();
                                return;
                            }
                            try
                            {
                                // Once the transport is stopping, frames already received are
                                // dropped instead of written to the channel.
                                if (!_transportCts.Token.IsCancellationRequested)
                                {
                                    Log.Debug(_logContext, $"ConnectionId {_connectionId}: Writing message to channel, Payload size: {message.Payload.Length}");
                                    await _channel.Writer.WritePayloadAsync(message.Payload, _logContext, _transportCts.Token)
                                        .ConfigureAwait(false);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                Log.Debug(_logContext, $"ConnectionId {_connectionId}: Canceled writing message to channel");
                            }
                        }
                        // The id is advanced only after the whole response has been handled, so a
                        // poll that times out or fails reuses the same id.
                        this.IncrementRequestId();
                    }
                    catch (OperationCanceledException)
                    {
                        // Only a timeout of this poll while the transport is still running is
                        // swallowed; any other cancellation goes to the outer handler and ends the
                        // loop.
                        if (TimeoutCts.IsCancellationRequested
                            && !_transportCts.IsCancellationRequested)
                        {
                            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Polling cancelled by timeout");
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug(_logContext, $"ConnectionId {_connectionId}: Poll loop cancelled");
            }
            catch (HttpRequestException e) when (e.InnerException is InvalidOperationException)
            {
                // This exception is thrown by desktop platforms if no internet connection is available.
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Poll loop failed");
                throw new TransportConnectException(TransportType.HttpLongPolling, $"Connection failed on poll loop", e.InnerException);
            }
            catch (Exception e)
            {
                // After a non-graceful stop, failures are expected, so they are neither logged nor
                // rethrown.
                if (!_nonGracefulStopCts.IsCancellationRequested)
                {
                    Log.Error(_logContext, $"ConnectionId {_connectionId}: Poll loop failed", e);
                    throw new TransportException($"Poll loop failed", e);
                }
            }
            finally
            {
                // If we get canceled or something and we didn't get a ping back, fail it so the user gets a response.
                // This is a no-op if a ping was already sent.
                Log.Debug(_logContext, $"ConnectionId {_connectionId}: Poll loop stopped");
                // Fails the start task if no response ever arrived; cancelling the transport here
                // also stops the send loop, so either loop ending brings down the other.
                _pingCompletionSource.TrySetException(new TransportConnectException(TransportType.HttpLongPolling, "Connection failed on poll loop ping"));
                _transportCts.Cancel();
            }
        }

        /// <summary>
        /// Increments the request id and stores it in the context.
        /// </summary>
        private void IncrementRequestId()
        {
            RequestId += 1;
            _context.SetValue(RequestIdKey, RequestId);
        }

        /// <summary>
        /// Executes an infinite loop that send messages to the server until the transport is stopped or an error is detected.
        /// </summary>
        /// <param name="sendUri">Send request URI.</param>
        /// <returns>The task representing the send job.</returns>
        private async Task SendLoop(Uri sendUri)
        {
            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Send loop started. Url: {sendUri}");
            var currentMessages = new List<Job<byte[]>>();
            try
            {
                while (true)
                {
                    // Wait for something to write
                    if (await _channel.Reader.WaitToReadAsync().WithCancellation(_logContext, _transportCts.Token).ConfigureAwait(false))
                    {
                        // Batch send message(s)
                        while (!_transportCts.Token.IsCancellationRequested)
                        {
                            if (_channel.Reader.TryRead(out var job))
                            {
                                currentMessages.Add(job);
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Another reader may have taken the item between the wait and the read,
                        // which leaves an empty batch.
                        if (currentMessages.Count == 0)
                        {
                            Log.Debug(_logContext, $"ConnectionId {_connectionId}: No messages in batch to send");
                            continue;
                        }

                        Log.Debug(_logContext, $"ConnectionId {_connectionId}: Sending {currentMessages.Count} message(s) to the server");

                        var content = new ByteArrayContent(MessagesToPayload(currentMessages));
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                        var request = new HttpRequestMessage(HttpMethod.Post, sendUri)
                        {
                            Content = content
                        };

                        using (var client = new HttpClient(_sendHandler, false))
                        {
                            // Only a non-graceful stop aborts a send in progress; a graceful stop
                            // lets the current batch finish.
                            var response = await client.SendAsync(request, _nonGracefulStopCts.Token).ConfigureAwait(false);
                            _pingCompletionSource.TrySetResult(true);
                            response.EnsureSuccessStatusCode();
                            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Message(s) sent successfully");
                            foreach (var message in currentMessages)
                            {
                                // Each job completes only after the server has accepted the whole
                                // batch.
                                message.TryComplete();
                            }
                            currentMessages.Clear();
                        }
                    }
                    else
                    {
                        // The channel has been completed.
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Messages in the batch being sent when the stop happened are cancelled, not
                // failed.
                foreach (var message in currentMessages)
                {
                    message.TryCancel();
                }
                Log.Debug(_logContext, $"ConnectionId {_connectionId}: Send loop canceled");
            }
            catch (HttpRequestException e) when (e.InnerException is InvalidOperationException)
            {
                // This exception is thrown by desktop platforms if no internet connection is available.
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Send loop failed");
                var connectException = new TransportConnectException(TransportType.HttpLongPolling, $"Connection failed on send loop", e);
                foreach (var message in currentMessages)
                {
                    message.TryFail(connectException);
                }
                throw connectException;
            }
            catch (Exception ex)
            {
                Log.Error(_logContext, $"ConnectionId {_connectionId}: Error while sending message(s)", ex);
                var exception = new TransportException("Send failed", ex);
                // Every message in the failed batch gets the same exception.
                foreach (var message in currentMessages)
                {
                    message.TryFail(exception);
                }
                if (!_nonGracefulStopCts.IsCancellationRequested)
                {
                    throw exception;
                }
            }
            finally
            {
                // If we get canceled or something and we didn't get a ping back, fail it so the user gets a response.
                // This is a no-op if a ping was already sent.
                _pingCompletionSource.TrySetException(new TransportConnectException(TransportType.HttpLongPolling, "Connection failed on send loop ping"));
                _transportCts.Cancel();
            }
            Log.Debug(_logContext, $"ConnectionId {_connectionId}: Send loop stopped");
        }

        /// <summary>
        /// Converts the serialized message batch into a single payload.
        /// Each message is composed of a frame type (4 bytes), a data length (4 bytes), both big-endian, and the data.
        /// </summary>
        /// <param name="messages">List of messages to batch into one payload.</param>
        /// <returns>Payload to send.</returns>
        private static byte[] MessagesToPayload(IEnumerable<Job<byte[]>> messages)
        {
            // Each message takes 8 header bytes plus its data, so two messages of 3 and 10 bytes
            // give 8 + 3 + 8 + 10 = 29 bytes.
            var payload = new byte[messages.Sum(message => message.Payload.Length + 8)];
            int globalOffset = 0;
            foreach (var message in messages)
            {
                // The frame type is written as a 4-byte big-endian integer; bytes 0 to 2 stay zero
                // from array allocation, which holds only while the enum value fits in one byte.
                payload[globalOffset + 3] = (byte)PayloadFrameType.Binary;
                globalOffset += 4;
                // .NET uses little-endian representation, but the data length should be in big-endian (network) representation.
                var currentLength = BitConverter.GetBytes(message.Payload.Length);
                // Keeps the wire format big-endian whatever the host byte order is.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(currentLength);
                }
                Buffer.BlockCopy(currentLength, 0, payload, globalOffset, currentLength.Length);
                globalOffset += currentLength.Length;
                Buffer.BlockCopy(message.Payload, 0, payload, globalOffset, message.Payload.Length);
                globalOffset += message.Payload.Length;
            }
            return payload;
        }

        /// <summary>
        /// Converts a payload response to a list of messages.
        /// </summary>
        /// <param name="inPayload">Response payload.</param>
        /// <returns>List of messages.</returns>
        private static IEnumerable<PayloadFrame> PayloadToMessages(byte[] inPayload)
        {
            // Reads a stream of frames, each an 8-byte big-endian header (type, length) followed
            // by the data; parsing stops at the first incomplete or malformed frame, so trailing
            // bytes are dropped silently. This is a lazy iterator: frames are decoded only as the
            // caller enumerates, so a Close frame ends decoding before later frames are touched.
            int offset = 0;
            while (offset < inPayload.Length)
            {
                // Example: a 13-byte payload holding one frame with 5 data bytes uses 8 + 5 = 13
                // bytes; with 12 bytes the data check below stops instead, and with 7 bytes this
                // check stops.
                if (offset + 8 > inPayload.Length)
                {
                    // Not enough bytes left for a frame header.
                    break;
                }

                // .NET uses little-endian representation, but the header values are in big-endian (network) representation.
                int frameType = BitConverter.ToInt32(inPayload, offset);
                if (BitConverter.IsLittleEndian)
                {
                    frameType = SwapEndianness(frameType);
                }
                offset += 4;

                int dataLength = BitConverter.ToInt32(inPayload, offset);
                if (BitConverter.IsLittleEndian)
                {
                    dataLength = SwapEndianness(dataLength);
                }
                offset += 4;

                // Without this check a negative length would pass the bounds test below and move
                // the offset backwards.
                if (dataLength < 0)
                {
                    // A negative data length does not describe a valid frame.
                    break;
                }

                // Compared as a subtraction so that a large length from the server cannot overflow
                // offset + dataLength.
                if (dataLength > inPayload.Length - offset)
                {
                    // There are not enough bytes for the data length.
                    // Long polling responses are packed as length-value representations,
                    // and thus, no more data would be available for this message.
                    break;
                }

                switch (frameType)
                {
                    case (int)PayloadFrameType.Close:
                        string closeReason = Encoding.UTF8.GetString(inPayload, offset, dataLength);
                        offset += dataLength;
                        yield return new PayloadFrame { FrameType = PayloadFrameType.Close, Reason = closeReason};
                        break;
                    case (int)PayloadFrameType.Binary:
                        var payload = new byte[dataLength];
                        Buffer.BlockCopy(inPayload, offset, payload, 0, payload.Length);
                        offset += dataLength;
                        yield return new PayloadFrame { FrameType = PayloadFrameType.Binary, Payload = payload };
                        break;
                    // Unknown frame types are skipped by their declared length so that later
                    // frames in the same response can still be read.
                    default:
                        offset += dataLength;
                        break;
                }
            }
        }

        /// <summary>
        /// Swaps the byte order of a 32-bit value.
        /// </summary>
        private static int SwapEndianness(int value)
        {
            // Swap big-endian to little-endian.
            return ((value & 0x0000_00ff) << 24) | // [1111_1111,0000_0000,0000_0000,0000_0000]
                ((value >> 8) & 0x0000_00ff) << 16 | // [0000_0000,1111_1111,0000_0000,0000_0000]
                ((value >> 16) & 0x0000_00ff) << 8 | // [0000_0000,0000_0000,1111_1111,0000_0000]
                ((value >> 24) & 0x0000_00ff); // [0000_0000,0000_0000,0000_0000,1111_1111]
        }

        /// <summary>
        /// Gets the receiver timeout specified when configuring the transport. If not set, the default is used.
        /// </summary>
        private int GetReceiverTimeoutInterval()
        {
            if (_receiverTimeout > 0)
            {
                return _receiverTimeout;
            }
            var configuration = this.GetTransportSettings();
            int pollingTimeoutMs = DefaultPollingTimeoutMs;
            if (configuration == null)
            {
                return pollingTimeoutMs;
            }
            // The value is taken from the transport settings under getPollingTimeoutMs; a value
            // that cannot be converted to an int falls back to the 10 s default.
            if (!configuration.parameters.TryGetValue(PollingTimeoutMsKey, out var m))
            {
                return pollingTimeoutMs;
            }
            try
            {
                pollingTimeoutMs = Convert.ToInt32(m);
            }
            catch (Exception)
            {
                // Use default
            }
            return pollingTimeoutMs;
        }
    }
}
