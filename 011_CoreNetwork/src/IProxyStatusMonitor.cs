using System;

namespace Core.Network
{
    /// <summary>
    /// Watches the device's proxy setting and tells when it changes.
    /// </summary>
    public interface IProxyStatusMonitor
    {
        ProxyStatus Status { get; }

        event Action<ProxyStatus> Changed;
    }
}
