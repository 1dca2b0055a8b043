/*
 * Public client contract: connect to an endpoint, send typed messages, pause and resume, and
 * disconnect. It reports connection lifecycle, heartbeat, delivery and received messages through
 * events. Network availability and a proxy can be set from outside.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Nucleus.Delivery;
using Nucleus.Endpoint;

namespace Nucleus
{
    public interface INucleusClient<TPayload>
    {
        event Action<string> Connected;
        event Action ConnectionInterrupted;
        event Action Reconnecting;
        event Action Reconnected;
        event Action GracefullyDisconnected;
        event Action<Exception> ReconnectFailed;
        event Action<Exception> ErrorOccurred;  
        event Action HeartbeatLost;
        event Action HeartbeatRestored;
        event Action Disconnected;
        event Action<string> Delivered;
        /// <summary>
        /// The only event whose handlers return a Task.
        /// </summary>
        event Func<Message<TPayload>, Task> Received;
        event Action Paused;
     
        bool IsConnected { get; }
        string SessionId { get; }        
        
        Task<string> Connect(IConnectionEndpoint endpoint, CancellationToken cancellationToken);
        Task Disconnect();
        Task Send(Message<TPayload> message, CancellationToken cancellationToken);
        /// <summary>
        /// Pause and Resume each come in two forms, one taking a cancellation token and one
        /// without.
        /// </summary>
        Task Pause();
        Task Pause(CancellationToken cancellationToken);
        Task Resume(CancellationToken cancellationToken); 
        Task Resume();
        void SetNetworkAvailable(bool isNetworkAvailable);
        /// <summary>
        /// Takes a proxy host and port, the same pair that IConnectionEndpoint.WithProxy accepts.
        /// </summary>
        void SetProxy(string host, int port);
    }
 }
