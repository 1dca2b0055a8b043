using System;

namespace Core.Network
{
    /// <summary>
    /// The device's connection to the network, and each change of it.
    /// </summary>
    public interface INetworkStatusMonitor
    {
        NetworkStatus Status { get; }

        event Action<NetworkStatus> Changed;
    }
}
