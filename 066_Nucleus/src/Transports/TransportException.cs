using System;

namespace Nucleus.Transports
{
    /// <summary>
    /// A transport failed to connect, send or receive, or its peer closed it with an error.
    /// </summary>
    public class TransportException : CommunicationException
    {
        public TransportException(string message) : base(message) { }
        public TransportException(string message, Exception innerException) : base(message, innerException) { }
    }
}
