/*
 * Transport exception holding a message, the transport type involved and, when built with the
 * second constructor, an inner exception; both constructors assign the type before returning.
 */
using System;

namespace Nucleus.Transports
{
    public class TransportConnectTimeoutException : TransportException
    {
        public TransportConnectTimeoutException(TransportType transportType, string message) : base(message)
        {
            TransportType = transportType;
        }

        public TransportConnectTimeoutException(TransportType transportType, string message, Exception innerException) : base(
            message, innerException)
        {
            TransportType = transportType;
        }

        public TransportType TransportType { get; }
    }
}
