/*
 * Transport exception that pairs a message with the transport type it refers to, plus an optional
 * inner exception via the second constructor; the type is set in both constructors.
 */
using System;

namespace Nucleus.Transports
{
    public class TransportNotAvailableException : TransportException
    {
        public TransportType TransportType { get; }

        public TransportNotAvailableException(TransportType transportType, string message) : base(message)
        {
            TransportType = transportType;
        }

        public TransportNotAvailableException(TransportType transportType, string message, Exception innerException) : base(
            message, innerException)
        {
            TransportType = transportType;
        }
    }
}
