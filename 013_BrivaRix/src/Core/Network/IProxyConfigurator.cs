namespace Core.Network
{
    /// <summary>
    /// Keeps the process's default proxy on the device's proxy.
    /// </summary>
    public interface IProxyConfigurator
    {
    }
}
