using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Channels;
using Nucleus.Logging;
using Stomp;
using Stomp.Frames;

namespace Nucleus.Protocols.Stomp
{
    /// <summary>
    /// Protocol that transforms binary stream into <see cref="StompFrameBase"/> objects and vice versa. Output of this protocol is compatible with <see cref="StompProtocol"/> input.
    /// </summary>
    /// <remarks>
    /// Usually you would want to specify <see cref="StompSubscribeFrame"/> and <see cref="StompConnectFrame"/> within protocol Start() handshake.
    /// Stop() handshake is using <see cref="StompDisconnectFrame"/>.
    /// </remarks>
    public class StompToBinaryProtocol : AbstractProtocolOverChannel<StompFrameBase, byte[]>
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(StompToBinaryProtocol));

        private readonly StompProtocolSettings _settings;
        private readonly StompMessageHistory _messageHistory;
        private readonly StompFrameConverter _frameConverter = new StompFrameConverter();
        
        /// <summary>
        /// Fresh ids per instance, so receipts and the subscription from another connection are not
        /// mistaken for this one.
        /// </summary>
        private readonly string _subscriptionReceiptId = Guid.NewGuid().ToString();
        private readonly string _disconnectReceiptId = Guid.NewGuid().ToString();
        private readonly string _subscriptionId = Guid.NewGuid().ToString();
        private bool _protocolErrorOccurred;
        private StompAcknowledgeSender _ackSender;

        /// <summary>
        /// Protocol that transforms binary stream into <see cref="StompFrameBase"/> objects and vice versa. Output of this protocol is compatible with <see cref="StompProtocol"/> input
        /// </summary>
        public StompToBinaryProtocol(Channel<Job<byte[]>, byte[]> channel, LogContext logContext, StompProtocolSettings settings, StompMessageHistory messageHistory)
            : base(channel, logContext, settings.StopHandshakeTimeout)
        {
            _settings = settings;
            _messageHistory = messageHistory;
        }

        /// <summary>
        /// Encoding outgoing message to be sent through the channel.
        /// </summary>
        protected override byte[] Encode(StompFrameBase message)
        {
            return _frameConverter.GetFrameBytes(message);
        }

        /// <summary>
        /// Decoding incoming binary payload received from the channel.
        /// </summary>
        protected override StompFrameBase Decode(byte[] payload)
        {
            Log.Debug(LogContext, string.Format("ConnectionId {0}: Decoding message, size: {1}", ConnectionId, payload.Length), null);
            return _frameConverter.GetFrame(payload);
        }

        /// <summary>
        /// Called when a heartbeat has to be sent to the remote endpoint.
        /// Sends a <see cref="StompHeartbeatFrame"/>.
        /// </summary>
        protected override Task HandleSendHeartbeatLost()
        {
            return Send(new StompHeartbeatFrame(), CancellationToken.None);
        }

        /// <summary>
        /// Override this function to specify and process handshake phase to be executed right after low-level communication channel is opened.
        /// Handshake messages are sent and received within this function. Return only after handshake has been complete.
        /// If there is any unrecoverable errors occurred during handshake - throw <see cref="ProtocolException"/> and <see cref="AbstractProtocol{TPayload,TCommonMessage}.Stop"/> will be called automatically.
        /// </summary>
        /// <remarks>
        /// Handshake procedures in different protocols vary and may imply negotiation procedures.
        /// Most of the binary protocols use some magic-word frames or frame sequences to perform handshake during connect.
        /// Additionally during the handshake process some of the protocol-specific configurations could be customized and plugged into other handler. E.g. protocols that support heartbeating could use some custom heartbeat settings provided by remote endpoint.
        /// Another use case is All-String protocols. If string-based protocol has message start and end delimiters - this may be also treated as handshake phase and message delimiters could be plugged into negotiated <see cref="LineProtocol"/> 
        /// To abort handshake process and cancel this procedure abruptly, you may throw <see cref="ProtocolException"/>
        /// You can and must use <see cref="AbstractProtocol{TPayload,TCommonMessage}.Send"/>, <see cref="AbstractProtocol{TPayload,TCommonMessage}.SendAndWaitFor(TCommonMessage,CancellationToken)"/> and <see cref="AbstractProtocol{TPayload,TCommonMessage}.SendAndWaitFor(TCommonMessage,Func{TCommonMessage,bool},CancellationToken)"/> from this function (no other modules should use these methods until handshake is complete).
        /// </remarks>
        protected override async Task StartHandshake(CancellationToken cancellationToken)
        {
            // TotalMilliseconds is cast to int, so intervals above int.MaxValue milliseconds
            // (about 24.8 days) overflow.
            var heartbeat = new StompHeartbeatSettings((int)_settings.SendHeartbeatInterval.TotalMilliseconds, (int)_settings.ReceiveHeartbeatInterval.TotalMilliseconds);

            var connect = new StompConnectFrame(StompCommand.Connect) { AcceptVersion = StompVersion.Version_1_2, Host = _settings.Host, Heartbeat = heartbeat };

            StompFrameBase confirmation;
            try
            {
                // Waiting for ERROR as well as CONNECTED makes a broker rejection end the wait at
                // once rather than run into the handshake timeout.
                confirmation = await SendAndWaitForWithTimeout(connect, MatchCommands(StompCommand.Connected, StompCommand.Error), cancellationToken, _settings.HandshakeFrameTimeout).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Debug(LogContext, "Handshake has been cancelled", null);
                throw;
            }
            catch (Exception ex)
            {
                throw new ProtocolException(string.Format("ConnectionId {0}: Start handshake failed during connect", ConnectionId), ex);
            }

            // An ERROR frame ends the wait successfully, so the command has to be checked here.
            if (confirmation.Command != StompCommand.Connected)
            {
                throw new ProtocolException(string.Format("ConnectionId {0}: Start handshake failed. Expected {1} frame, got {2} frame", ConnectionId, StompCommand.Connected, confirmation.Command));
            }
            string sessionId;
            // The 'session' header is required here even though its value is not used further.
            if (!confirmation.Headers.TryGetValue("session", out sessionId))
            {
                throw new ProtocolException(string.Format("ConnectionId {0}: Start handshake failed. No 'session' header present in {1} frame", ConnectionId, confirmation.Command));
            }

            // The cast is valid because the command was checked to be Connected.
            var connectedFrame = (StompConnectedFrame)confirmation;

            // The result of negotiation with the broker's heart-beat header replaces the locally
            // requested intervals.
            heartbeat = heartbeat.NegotiateWith(connectedFrame.Heartbeat);

            Log.Info(LogContext, string.Format("ConnectionId {0}: Negotiated heartbeat settings {1}", ConnectionId, heartbeat), null);

            var subscribe = new StompSubscribeFrame
            {
                AcknowledgeMode = _settings.ClientAckMode,
                Destination = _settings.Destination,
                Receipt = _subscriptionReceiptId,
                SubscriptionId = _subscriptionId
            };

            try
            {
                // Unlike the connect step, cancellation here is also wrapped into a
                // ProtocolException.
                confirmation = await SendAndWaitForWithTimeout(subscribe, MatchCommands(StompCommand.Receipt, StompCommand.Error), cancellationToken, _settings.HandshakeFrameTimeout).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new ProtocolException(string.Format("ConnectionId {0}: Start handshake failed during subscribe", ConnectionId), ex);
            }

            if (confirmation.Command != StompCommand.Receipt)
            {
                throw new ProtocolException(string.Format("ConnectionId {0}: Start handshake failed. Expected {1} frame, got {2} frame", ConnectionId, StompCommand.Receipt, confirmation.Command));
            }
            // The receipt id is compared with the one sent, so a RECEIPT for some other request
            // does not count as subscription confirmation.
            if (((StompReceiptFrame)confirmation).ReceiptId != _subscriptionReceiptId)
            {
                throw new ProtocolException(string.Format("ConnectionId {0}: Start handshake failed. Invalid receiptId. Expected {1}, got {2}", ConnectionId, _subscriptionReceiptId, ((StompReceiptFrame)confirmation).ReceiptId));
            }

            // Heartbeating starts only after both CONNECT and SUBSCRIBE are confirmed, using the
            // negotiated values; receive goes first, then send.
            SetupHeartbeat(heartbeat.ReceiveIntervalMs, heartbeat.SendIntervalMs, _settings.HeartbeatTolerance, _settings.HeartbeatCheckInterval);
        }

        /// <summary>
        /// Same as <see cref="AbstractProtocol{TPayload,TCommonMessage}.SendAndWaitFor(TCommonMessage,Func{TCommonMessage, bool},CancellationToken)"/> but with given timeout.
        /// If timeout happens the wait is cancelled.
        /// Method might be helpful for <see cref="StartHandshake"/> function because of predefined handshake timeout.
        /// </summary>
        protected async Task<StompFrameBase> SendAndWaitForWithTimeout(StompFrameBase message, Func<StompFrameBase, bool> match, CancellationToken cancellationToken, TimeSpan timeout)
        {
            // The linked source cancels on either the caller's token or the timeout, and is
            // disposed once the wait ends.
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                linked.CancelAfter(timeout);
                return await SendAndWaitFor(message, match, linked.Token);
            }
        }

        /// <summary>
        /// Override this function to specify and process handshake phase to be executed right before low-level communication channel is closed.
        /// Handshake messages are sent and received within this function. Return only after handshake has been complete.
        /// </summary>
        /// <remarks>
        /// Handshake procedures in different protocols vary and may imply negotiation procedures.
        /// Most of the binary protocols use some magic-word frames or frame sequences to perform handshake during connect.
        /// Additionally during the handshake process some of the protocol-specific configurations could be customized and plugged into other handler. E.g. protocols that support heartbeating could use some custom heartbeat settings provided by remote endpoint.
        /// Another use case is All-String protocols. If string-based protocol has message start and end delimiters - this may be also treated as handshake phase and message delimiters could be plugged into negotiated <see cref="LineProtocol"/> 
        /// To abort handshake process and cancel this procedure abruptly, you may throw <see cref="ProtocolException"/>
        /// You can and must use <see cref="AbstractProtocol{TPayload,TCommonMessage}.Send"/>, <see cref="AbstractProtocol{TPayload,TCommonMessage}.SendAndWaitFor(TCommonMessage,CancellationToken)"/> and <see cref="AbstractProtocol{TPayload,TCommonMessage}.SendAndWaitFor(TCommonMessage,Func{TCommonMessage,bool},CancellationToken)"/> from this function (no other modules should use these methods until handshake is complete).
        /// </remarks>
        protected override async Task StopHandshake(CancellationToken cancellationToken)
        {
            // don't wait for server response if protocol error happened
            if (!_protocolErrorOccurred)
            {
                var disconnect = new StompDisconnectFrame { Receipt = _disconnectReceiptId };

                // This wait has no timeout of its own; it ends only on a matching frame or the
                // given token.
                var confirmation = await SendAndWaitFor(disconnect, MatchCommands(StompCommand.Receipt, StompCommand.Error), cancellationToken).ConfigureAwait(false);

                if (confirmation.Command != StompCommand.Receipt)
                {
                    throw new ProtocolException(string.Format("ConnectionId {0}: Stop handshake failed. Expected {1} frame, got {2} frame", ConnectionId, StompCommand.Receipt, confirmation.Command));
                }
                // Only the receipt for this DISCONNECT confirms the stop.
                if (((StompReceiptFrame)confirmation).ReceiptId != _disconnectReceiptId)
                {
                    throw new ProtocolException(string.Format("ConnectionId {0}: Stop handshake failed. Invalid receiptId. Expected {1}, got {2}", ConnectionId, _disconnectReceiptId, ((StompReceiptFrame)confirmation).ReceiptId));
                }
            }
        }

        /// <summary>
        /// Function that is called every time valid <see cref="StompFrameBase"/> is received by protocol and decoded from binary sequence.
        /// This is the core method for internal events for each incoming message. You may review and process incoming message here or throw a <see cref="ProtocolException"/> to immediately cancel the message receiving
        /// </summary>
        protected override Task OnReceived(StompFrameBase message)
        {
            switch (message.Command)
            {
                // SEND and MESSAGE frames are the only ones handed to subscribers.
                case StompCommand.Send:
                case StompCommand.Message:
                    return InvokeReceived(message);

                case StompCommand.Connected:
                    return Task.CompletedTask;

                case StompCommand.Receipt:
                    var receiptId = ((StompReceiptFrame)message).ReceiptId;
                    // A RECEIPT with a missing or empty id is not reported as delivered.
                    if (!string.IsNullOrEmpty(receiptId))
                    {
                        InvokeDelivered(receiptId);
                    }
                    return Task.CompletedTask;

                case StompCommand.Error:
                    Log.Error(LogContext, message.Body, null);
                    // Set before raising the event so that StopHandshake, if triggered by the
                    // error, skips the DISCONNECT exchange and does not wait for a reply that may
                    // never come.
                    _protocolErrorOccurred = true;
                    InvokeErrorOccurred(message.Body);
                    return Task.CompletedTask;
                default:
                    return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Logs every received frame and passes it on to the base implementation.
        /// </summary>
        protected override void Receiving(StompFrameBase message)
        {
            Log.Debug(LogContext, string.Format("ConnectionId {0}: Frame '{1}' received", ConnectionId, message.Command), null);
            base.Receiving(message);
        }

        /// <summary>
        /// Validate message when <see cref="AbstractProtocol{TPayload,TCommonMessage}.OnReceived"/> and return negated result. 
        /// If message is invalid then it is just ignored, there should be no other side effects. 
        /// To handle message creatively instead set MessageHandled flag in this function and return false. 
        /// In this case <see cref="AbstractProtocol{TPayload,TCommonMessage}.OnReceived"/> won't be called.
        /// </summary>
        protected override bool Validate(StompFrameBase message)
        {
            // In Auto mode the broker needs no ack, so every frame passes and no history is kept;
            // _ackSender is also null in that mode, which is why this check must come before any
            // use of it.
            if (_settings.ClientAckMode == StompAcknowledgeMode.Auto)
            {
                return true;
            }

            if (message.Command != StompCommand.Message)
            {
                return true;
            }

            string ackId;
            // A MESSAGE without an 'ack' header cannot be acknowledged or checked for duplicates,
            // so it is passed on unchanged.
            if (!message.Headers.TryGetValue("ack", out ackId))
            {
                Log.Warn(LogContext, string.Format(
                    "ConnectionId {0}: Acknowledge per message is enabled, but message frame does not contain 'ack' header. Skipping acknowledge.",
                    ConnectionId), null);
                return true;
            }

            // After Stop has been called, the message is neither recorded in history nor
            // acknowledged, so the broker may redeliver it to a later connection.
            if (StopCalled)
            {
                Log.Warn(LogContext, string.Format(
                    "ConnectionId {0}: Protocol stop called. Cancelling processing of message with ack = {1}.",
                    ConnectionId, ackId), null);
                return false;
            }

            // The ack id is the key for duplicate detection; the history is shared from outside,
            // so it can span reconnects of this protocol.
            var isDuplicate = _messageHistory.Contains(ackId);
            if (isDuplicate)
            {
                Log.Warn(LogContext, string.Format(
                    "ConnectionId {0}: Message with ack = {1} was already acknowledged before or it was timed out/cancelled before.",
                    ConnectionId, ackId), null);
            }
            else
            {
                _messageHistory.Add(ackId);
            }

            // Duplicates are acknowledged again too, so the broker stops redelivering them even
            // though they are not passed on.
            _ackSender.AcknowledgeMessage(ackId);

            // Returning false drops the frame, so a repeated ack id never reaches OnReceived or
            // the Received event.
            return !isDuplicate;
        }

        protected override Task BeforeStart()
        {
            // The sender is created only for non-Auto modes; Validate and AfterStop rely on it
            // being null exactly when the mode is Auto.
            if (_settings.ClientAckMode != StompAcknowledgeMode.Auto)
            {
                _ackSender = new StompAcknowledgeSender(this, LogContext, _subscriptionId, ConnectionId, _settings.ClientAckMode);
                _ackSender.Start();   
            }

            return base.BeforeStart();
        }

        /// <summary>
        /// This event handler will be called right after <see cref="AbstractProtocol{TPayload,TCommonMessage}.RunCancellationToken"/> has been signalled and all <see cref="AbstractProtocol{TPayload,TCommonMessage}.SendAndWaitFor(TCommonMessage,CancellationToken)"/> methods awaiting for confirmation are done.
        /// In this handler you expected to cleanup your handshake internals. If you don't need any handshake internals cleanup (i.e. just send something right before stopping) then you may not override this handler.
        /// </summary>
        /// <remarks>
        /// This handler could be useful when implementing anything that somehow supports handshake/negotiation procedures of it's own.
        /// This procedures may imply sequence of sent and received messages that we should hide inside protocol.
        /// This handler could be also useful to send something back to remote endpoint right before connection is closed.
        /// </remarks>
        protected override async Task AfterStop(bool graceful)
        {
            // Null when the ack mode is Auto, since BeforeStart then never creates a sender.
            if (_ackSender != null)
            {
                // Pending acknowledgements are stopped before the base cleanup runs.
                await _ackSender.Stop().ConfigureAwait(false);   
            }

            await base.AfterStop(graceful).ConfigureAwait(false);
        }

        private static Func<StompFrameBase, bool> MatchCommands(params StompCommand[] commands)
        {
            return f =>
            {
                // Match is by command only; frames with other commands are not taken as the
                // awaited reply.
                var isMatch = Array.IndexOf(commands, f.Command) != -1;
                return isMatch;
            };
        }
    }
}
