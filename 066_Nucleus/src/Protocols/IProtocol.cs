/*
 * Contract for a message protocol that is started with a connection id, sends messages and is
 * stopped gracefully or not. It raises events for received messages, delivered ids, errors and
 * heartbeat changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nucleus.Protocols
{
    public interface IProtocol<TMessage>
    {
        event Func<TMessage, Task> Received;
        event Action<string> Delivered;
        event Action<string> ErrorOccurred;
        event Action HeartbeatLost;
        event Action HeartbeatRestored;
        
        Task Start(string connectionId);
        Task Send(TMessage message, CancellationToken cancellationToken);
        Task Stop(bool graceful);
        void TriggerReceiveHeartbeat();
    }
}
