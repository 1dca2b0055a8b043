/*
 * Layers this protocol over an inner one. Sends are forwarded to the inner protocol, and its
 * received, delivered, error and heartbeat events are routed to this instance's handlers.
 * BeforeStart subscribes before starting the inner protocol with the same connection id. AfterStop
 * unsubscribes before stopping it, so inner events raised while it stops are not forwarded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Logging;

namespace Nucleus.Protocols
{
    /// <summary>
    ///     Abstract subprotocol
    /// </summary>
    /// <typeparam name="TMessage">The message instance to be sent</typeparam>
    /// <typeparam name="TOtherMessage">
    ///     An underlying subprotocol <see cref="IProtocol{TMessage}" />'s message instance to be
    ///     sent
    /// </typeparam>
    public abstract class AbstractSubProtocol<TMessage, TOtherMessage> : AbstractProtocol<TMessage, TOtherMessage>
    {
        private readonly IProtocol<TOtherMessage> _protocol;

        protected AbstractSubProtocol(IProtocol<TOtherMessage> protocol, LogContext logContext, TimeSpan stopHandshakeTimeout)
            : base(logContext, stopHandshakeTimeout)
        {
            _protocol = protocol;
        }

        protected override async Task BeforeStart()
        {
            // Base start logic runs before the inner protocol is wired up and started.
            await base.BeforeStart().ConfigureAwait(false);

            _protocol.Received      += OnReceived;
            _protocol.Delivered     += InvokeDelivered;
            _protocol.ErrorOccurred += InvokeErrorOccurred;
            _protocol.HeartbeatLost += InvokeHeartbeatLost;
            _protocol.HeartbeatRestored += InvokeHeartbeatRestored;

            // The inner protocol starts only after the handlers are attached, so events raised as
            // soon as it starts are not missed.
            await _protocol.Start(ConnectionId).ConfigureAwait(false);
        }

        protected override async Task SendOther(TOtherMessage message, CancellationToken cancellationToken)
        {
            await _protocol.Send(message, cancellationToken).ConfigureAwait(false);
        }

        protected override async Task AfterStop(bool graceful)
        {
            _protocol.Received       -= OnReceived;
            _protocol.Delivered      -= InvokeDelivered;
            _protocol.ErrorOccurred  -= InvokeErrorOccurred;
            _protocol.HeartbeatLost -= InvokeHeartbeatLost;
            _protocol.HeartbeatRestored -= InvokeHeartbeatRestored;

            // The same graceful flag is passed down, and the inner protocol is fully stopped
            // before the base cleanup runs.
            await _protocol.Stop(graceful).ConfigureAwait(false);

            await base.AfterStop(graceful).ConfigureAwait(false);
        }

        protected override void OnTriggerReceiveHeartbeat()
        {
            // A heartbeat trigger on this layer is passed to the inner protocol first, then
            // handled by the base.
            _protocol.TriggerReceiveHeartbeat();

            base.OnTriggerReceiveHeartbeat();
        }
    }
}
