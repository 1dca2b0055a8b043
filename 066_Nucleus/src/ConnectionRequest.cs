/*
 * Bundles the settings for one connection attempt into an object with read-only fields and stamps
 * each instance with a numeric string identifier. The identifier comes from a counter shared by
 * every instance.
 */
using Nucleus.Transports;
using Nucleus.Endpoint;
using System;
using System.Threading;
using Nucleus.Dto;

namespace Nucleus
{
    /// <summary>
    /// Wrapper class for a connection request
    /// </summary>
    public class ConnectionRequest
    {
        /// <summary>
        /// Shared by every instance. It starts at zero, so the first request gets id "1", the
        /// second "2", and so on.
        /// </summary>
        private static int _connectionCounter;

        public readonly string ConnectionId;
        public readonly CompressionSettings CompressionSettings;
        public readonly TransportType PreferredTransportType;
        public readonly TransferMode PreferredTransferMode;
        public readonly TransportSettings[] TransportsSettings;
        public readonly TimeSpan HandshakeFrameTimeout;
        public readonly IConnectionEndpoint Endpoint;

        public ConnectionRequest(
            IConnectionEndpoint endpoint,
            CompressionSettings compressionSettings,
            TransportType preferredTransportType,
            TransferMode preferredTransferMode,
            TransportSettings[] transportSettings,
            int handshakeFrameTimeoutMs = 5000)
        {
            ConnectionId = CreateConnectionId();
            Endpoint = endpoint;
            CompressionSettings = compressionSettings;
            PreferredTransportType = preferredTransportType;
            PreferredTransferMode = preferredTransferMode;
            TransportsSettings = transportSettings;
            // With the default of 5000 this becomes a five-second TimeSpan.
            HandshakeFrameTimeout = TimeSpan.FromMilliseconds(handshakeFrameTimeoutMs);
        }

        private static string CreateConnectionId()
        {
            // The atomic increment keeps ids distinct when requests are built on several threads
            // at once. Past int.MaxValue the counter wraps, and ids turn negative.
            return Interlocked.Increment(ref _connectionCounter).ToString();
        }

    }
}
