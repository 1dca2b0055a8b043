/*
 * Base class for a protocol that translates between a public message type and a wire message type.
 * Send encodes a message and passes it to SendOther, while subclasses feed each incoming wire
 * message to OnReceived, which decodes and validates it and then either hands it to a pending
 * WaitFor or raises Received. Start stores the connection id and runs BeforeStart and then
 * StartHandshake. Stop cancels the start handshake and stops the heartbeats, and on a graceful
 * stop it runs StopHandshake under a timeout before AfterStop. The optional receive and send
 * heartbeats created by SetupHeartbeat are beaten on traffic, and their loss and restore are
 * forwarded as public events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Extensions;
using Nucleus.Logging;

namespace Nucleus.Protocols
{
    public abstract class AbstractProtocol<TMessage, TOtherMessage> : IProtocol<TMessage>
    {
        private static readonly Logger Log = LogManager.GetLogger("AbstractProtocol");

        /// <summary>
        /// Cancelled by Stop so that a start handshake still running sees the stop. It is created
        /// once and stays cancelled, so a Start after Stop passes an already-cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _startHandshakeCts = new CancellationTokenSource();
        /// <summary>
        /// Cancelled only through CancelAfter during a graceful Stop, which bounds how long
        /// StopHandshake may run.
        /// </summary>
        private readonly CancellationTokenSource _stopHandshakeCts = new CancellationTokenSource();
        private readonly TimeSpan _stopHandshakeTimeout;

        protected readonly LogContext LogContext;

        private Heartbeat _receiveHeartbeat;
        private Heartbeat _sendHeartbeat;

        protected AbstractProtocol(LogContext logContext, TimeSpan stopHandshakeTimeout)
        {
            _stopHandshakeTimeout = stopHandshakeTimeout;
            LogContext = logContext;
        }

        /// <summary>
        /// Raised through InvokeAsync, only for decoded messages that pass Validate and that no
        /// WaitFor handler marks as handled.
        /// </summary>
        public event Func<TMessage, Task> Received;

        /// <summary>
        /// This event and the ones below start with an empty handler, so they can be invoked
        /// without a null check.
        /// </summary>
        public event Action<string /* messageId */> Delivered = e => {};
        public event Action<string /* errorMessage */> ErrorOccurred = e => {};
        public event Action HeartbeatLost = () => { };
        public event Action HeartbeatRestored = () => { };
        /// <summary>
        /// Private channel used by WaitFor, which sees a message before Received does; setting
        /// Handled keeps the message from reaching Received.
        /// </summary>
        private event Action<MessageReceivedArgs<TMessage>> InternalReceived = e => {};

        protected string ConnectionId { get; private set; }
        /// <summary>
        /// Set to true at the start of Stop and never reset.
        /// </summary>
        protected bool StopCalled { get; private set; }

        public async Task Start(string connectionId)
        {
            // Set before the hooks run because every log line includes it.
            ConnectionId = connectionId;
            await BeforeStart().ConfigureAwait(false);
            await StartHandshake(_startHandshakeCts.Token).ConfigureAwait(false);
        }

        public async Task Send(TMessage message, CancellationToken cancellationToken)
        {
            var otherMessage = Encode(message);

            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Sending message");

            // The send heartbeat is beaten and OnSent runs only after SendOther completes; if
            // SendOther throws, neither happens.
            await SendOther(otherMessage, cancellationToken).ConfigureAwait(false);

            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Message sent");

            _sendHeartbeat?.Beat();

            OnSent(message);
        }

        public virtual async Task Stop(bool graceful)
        {
            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Stop(graceful = {graceful}) called");

            // The flag is set and the start handshake cancelled before any stop hook runs, so code
            // still running in StartHandshake observes the stop.
            StopCalled = true;

            _startHandshakeCts.Cancel();

            StopHeartbeat();

            BeforeStop(graceful);

            if (graceful)
            {
                // The timeout clock starts only here; with a 5 second timeout, StopHandshake gets
                // 5 seconds before its token is cancelled. Both catches log and swallow the
                // exception, so AfterStop always runs, and a non-graceful stop skips the handshake
                // entirely.
                _stopHandshakeCts.CancelAfter(_stopHandshakeTimeout);

                try
                {
                    await StopHandshake(_stopHandshakeCts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException ex)
                {
                    Log.Warn(LogContext, $"ConnectionId {ConnectionId}: Stop handshake canceled", ex);
                }
                catch (Exception ex)
                {
                    Log.Error(LogContext, $"ConnectionId {ConnectionId}: Stop handshake failed", ex);
                }
            }

            await AfterStop(graceful).ConfigureAwait(false);
        }

        public void TriggerReceiveHeartbeat()
        {
            // Beats the receive heartbeat without decoding a message. The subclass hook still runs
            // when no heartbeat was set up.
            _receiveHeartbeat?.Beat();
            OnTriggerReceiveHeartbeat();
        }

        #region Delegatable Empty Implementation

        protected virtual Task BeforeStart() => Task.CompletedTask;
        protected virtual Task StartHandshake(CancellationToken cancellationToken) => Task.CompletedTask;

        protected virtual void BeforeStop(bool graceful) { }
        protected virtual Task StopHandshake(CancellationToken cancellationToken) => Task.CompletedTask;
        protected virtual Task AfterStop(bool graceful) => Task.CompletedTask;

        protected virtual void OnTriggerReceiveHeartbeat() { }
        protected virtual void OnSent(TMessage message) { }

        protected virtual void Receiving(TOtherMessage message) {}
        protected virtual void Receiving(TMessage message) {}

        /// <summary>
        /// Default accepts every message.
        /// </summary>
        protected virtual bool Validate(TMessage message) => true;

        #endregion

        #region Abstract Methods

        protected abstract TOtherMessage Encode(TMessage message);
        protected abstract TMessage Decode(TOtherMessage message);
        protected abstract Task SendOther(TOtherMessage message, CancellationToken cancellationToken);

        #endregion

        #region Helper Methods

        /// <summary>
        /// Subclasses call this with each incoming wire message. The steps are: beat, raw hook,
        /// decode, decoded hook, validate, waiters, then the virtual OnReceived. A message rejected
        /// by Validate still counts as a heartbeat but is never offered to WaitFor.
        /// </summary>
        protected Task OnReceived(TOtherMessage otherMessage)
        {
            Log.Debug(LogContext, $"ConnectionId {ConnectionId}: OnReceived routine started.");

            _receiveHeartbeat?.Beat();

            Receiving(otherMessage);

            var message = Decode(otherMessage);

            Receiving(message);

            if (!Validate(message))
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Validate returned 'false'. Skip raising 'Received' event.");
                return Task.CompletedTask;
            }

            var args = new MessageReceivedArgs<TMessage>(message);
            // Every subscribed waiter is invoked, and if any of them sets Handled, Received is
            // skipped for this message.
            InternalReceived(args);
            if (args.Handled)
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Message handled via 'InternalReceived' event. Skip raising 'Received' event.");
                return Task.CompletedTask;
            }

            return OnReceived(message);
        }

        /// <summary>
        /// Override to intercept decoded messages before Received is raised.
        /// </summary>
        protected virtual Task OnReceived(TMessage message) => InvokeReceived(message);

        protected Task InvokeReceived(TMessage message)
        {
            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Raising 'Received' event.");

            return Received.InvokeAsync(message);
        }

        protected void InvokeDelivered(string messageId)
        {
            Delivered(messageId);
        }

        protected void InvokeErrorOccurred(string errorMessage)
        {
            ErrorOccurred(errorMessage);
        }

        protected void InvokeHeartbeatLost()
        {
            HeartbeatLost();
        }

        protected void InvokeHeartbeatRestored()
        {
            HeartbeatRestored();
        }

        /// <summary>
        /// Capture received messages until a message matching <code>match</code> is received
        /// </summary>
        protected async Task<TMessage> WaitFor(Func<TMessage, bool> match, CancellationToken cancellationToken)
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the receive path while OnReceived is still executing.
            var tcs = new TaskCompletionSource<TMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

            // If the token is already cancelled, the callback runs at once and the await below
            // throws a cancellation exception.
            var registration = cancellationToken.Register(() => tcs.TrySetCanceled());

            void OnReceived(MessageReceivedArgs<TMessage> e)
            {
                // A message that does not match is left unhandled and goes on to Received.
                if (!match(e.Message)) return;

                e.Handled = true;
                // Disposing the registration stops a later cancellation from touching the source.
                // If a second matching message arrives before the handler is removed, it is still
                // marked Handled, but its TrySetResult does nothing, so that message is dropped.
                registration.Dispose();
                tcs.TrySetResult(e.Message);
            }

            try
            {
                // WaitFor runs synchronously up to this await, so in SendAndWaitFor the handler is
                // already subscribed before Send is called and a fast reply is not missed.
                InternalReceived += OnReceived;

                return await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                InternalReceived -= OnReceived;
            }
        }

        /// <summary>
        /// Send a message and wait for a response message matching <code>match</code>.
        /// If sending fails, the wait is canceled.
        /// </summary>
        protected async Task<TMessage> SendAndWaitFor(
            TMessage message,
            Func<TMessage, bool> match,
            CancellationToken cancellationToken)
        {
            // sendCts exists only to cancel the wait when Send throws; the linked token also
            // cancels the wait when the caller's token is cancelled.
            using (var sendCts = new CancellationTokenSource())
            using (var waitCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, sendCts.Token))
            {
                var waitTask = WaitFor(match, waitCts.Token);

                try
                {
                    await Send(message, cancellationToken).ConfigureAwait(false);
                }
                catch
                {
                    sendCts.Cancel();
                    throw;
                }

                // After a successful send, the wait lasts until a match arrives or the caller's
                // token is cancelled; there is no timeout of its own.
                return await waitTask.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A value of zero or less for either interval disables that heartbeat. The receive
        /// threshold is receiveIntervalMs as given, while the send threshold is scaled by
        /// tolerance; for example, 1000 and 0.8 give 800ms.
        /// </summary>
        protected void SetupHeartbeat(int receiveIntervalMs, int sendIntervalMs, float tolerance, TimeSpan checkInterval)
        {
            if (receiveIntervalMs > 0)
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Setting up receive heartbeat with threshold {receiveIntervalMs}ms");

                _receiveHeartbeat = new Heartbeat(
                    TimeSpan.FromMilliseconds(receiveIntervalMs),
                    checkInterval,
                    "RECEIVE",
                    LogContext);

                _receiveHeartbeat.Lost += OnReceiveHeartbeatLost;
                // Only the receive heartbeat has a Restored handler.
                _receiveHeartbeat.Restored += OnReceiveHeartbeatRestored;

                _receiveHeartbeat.Start();
            }
            else
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: No receive heartbeat is set up");
            }

            if (sendIntervalMs > 0)
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Setting up send heartbeat with threshold {sendIntervalMs}ms");

                _sendHeartbeat = new Heartbeat(
                    TimeSpan.FromMilliseconds(sendIntervalMs * tolerance),
                    checkInterval,
                    "SEND",
                    LogContext);

                _sendHeartbeat.Lost += OnSendHeartbeatLost;

                _sendHeartbeat.Start();
            }
            else
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: No send heartbeat is set up");
            }
        }

        /// <summary>
        /// Called from OnSendHeartbeatLost. If it throws, the exception is logged and the send
        /// heartbeat stays stopped.
        /// </summary>
        protected virtual Task HandleSendHeartbeatLost() => Task.CompletedTask;

        #endregion

        #region Private Methods

        /// <summary>
        /// The handlers are removed before Stop so no loss is reported during shutdown. The fields
        /// are not cleared, so later Beat calls still reach the stopped heartbeats.
        /// </summary>
        private void StopHeartbeat()
        {
            if (_receiveHeartbeat != null)
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Stopping receive heartbeat");

                _receiveHeartbeat.Lost -= OnReceiveHeartbeatLost;
                _receiveHeartbeat.Restored -= OnReceiveHeartbeatRestored;
                _receiveHeartbeat.Stop();
            }

            if (_sendHeartbeat != null)
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Stopping send heartbeat");

                _sendHeartbeat.Lost -= OnSendHeartbeatLost;
                _sendHeartbeat.Stop();
            }
        }

        private void OnReceiveHeartbeatLost()
        {
            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Receive heartbeat lost");

            // The receive heartbeat restarts at once, before HeartbeatLost is raised, so
            // monitoring continues; the send heartbeat restarts only after its handler succeeds.
            _receiveHeartbeat.Start();

            InvokeHeartbeatLost();
        }

        private void OnReceiveHeartbeatRestored()
        {
            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Receive heartbeat restored");

            InvokeHeartbeatRestored();
        }

        /// <summary>
        /// This is async void, so the catch keeps exceptions from escaping to whoever raised the
        /// Lost event.
        /// </summary>
        private async void OnSendHeartbeatLost()
        {
            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Send heartbeat lost");

            try
            {
                await HandleSendHeartbeatLost().ConfigureAwait(false);

                // restart stopped timer. this needs to be inside the try block so that if callback raises an exception the timer is not restarted
                _sendHeartbeat.Start();

                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Send heartbeat restarted");
            }
            catch (Exception ex)
            {
                Log.Error(LogContext, $"ConnectionId {ConnectionId}: Send heartbeat failed", ex);
            }
        }

        #endregion
    }
}
