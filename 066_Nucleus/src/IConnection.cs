/*
 * Contract for a single connection that is started with a request, sends messages, and is stopped
 * either gracefully or not. Delivery, inbound messages, heartbeat changes, protocol errors and
 * transport stops are reported through events that pass the connection itself as the sender.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Nucleus.Transports;

namespace Nucleus
{
    public interface IConnection<TMessage>
    {
        event Action<IConnection<TMessage>, string> MessageDelivered;
        /// <summary>
        /// Unlike the other events, handlers return a Task.
        /// </summary>
        event Func<IConnection<TMessage>, TMessage, Task> MessageReceived;
        event Action<IConnection<TMessage>> HeartbeatLost;
        event Action<IConnection<TMessage>> HeartbeatRestored;
        event Action<IConnection<TMessage>, string> ProtocolErrorOccurred;
        event Action<IConnection<TMessage>, TransportException> TransportStopped;
     
        bool IsConnected { get; }
        string ConnectionId { get; }
        Task Start(ConnectionRequest request, CancellationToken cancellationToken);
        Task Stop(bool graceful);
        Task Send(TMessage message, CancellationToken cancellationToken);
    }
}
