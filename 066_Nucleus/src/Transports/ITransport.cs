/*
 * Transport contracts: a factory that creates a transport for a preferred type, and a transport
 * that moves byte-array jobs over a channel. A transport is started with a requested transfer mode
 * and a connection id, raises Stopped and Receiving, and is stopped gracefully or not. The enums
 * define the transport types, transfer modes and internal frame types.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Nucleus.Channels;

namespace Nucleus.Transports
{
    public interface ITransportFactory
    {
        ITransport CreateTransport(TransportType preferredTransportType);
    }

    public interface ITransport
    {
        event Action<TransportException> Stopped;
        event Action Receiving;

        TransportType TransportType { get; }
        TransferMode Mode { get; }
        
        Task Start(TransportRequest request, 
            Channel<byte[], Job<byte[]>> channel, 
            TransferMode requestedTransferMode,
            string connectionId,
            CancellationToken cancellationToken);
        
        Task Stop(bool graceful);
    }
    
    public enum TransportType
    {
        WebSocket,
        HttpLongPolling,
        /// <summary>
        /// An alias with the same value as HttpLongPolling.
        /// </summary>
        LongPolling = HttpLongPolling
    }
    
    public enum TransferMode : int 
    {

        Binary = 0x1,
        Text = 0x2
    }
    
    /// <summary>
    /// Internal frame codes, in which Binary shares the value 0x1 with TransferMode.Binary.
    /// </summary>
    enum PayloadFrameType : int 
    {
        Close = 0x0,
        Binary = 0x1,
    }    
}
