/*
 * Request objects for starting a connection (binary mode by default) and a transport, where the
 * transport request has no members.
 */
using Nucleus.Transports;

namespace Nucleus
{
    public class ConnectionRequest
    {
        public TransferMode TransferMode { get; set; } = TransferMode.Binary;
    }

    public class TransportRequest
    {
    }
}
