/*
 * Transport exception that carries the transport type it concerns along with a message and,
 * through the second constructor, an inner exception as cause; both constructors set the type.
 */
using System;

namespace Nucleus.Transports
{
    public class TransportConnectException : TransportException
    {
        public TransportType TransportType { get; }

        public TransportConnectException(TransportType transportType, string message) : base(message)
        {
            TransportType = transportType;
        }

        public TransportConnectException(TransportType transportType, string message, Exception innerException) : base(
            message, innerException)
        {
            TransportType = transportType;
        }
    }
}
