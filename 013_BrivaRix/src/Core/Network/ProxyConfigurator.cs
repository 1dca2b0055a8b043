using System.Net;
using System.Net.Http;

namespace Core.Network
{
    /// <summary>
    /// From its creation on, HTTP clients that use the default proxy go through the proxy the
    /// monitor reports, or straight out when it reports none.
    /// </summary>
    public class ProxyConfigurator : IProxyConfigurator
    {
        public ProxyConfigurator(IProxyStatusMonitor proxyStatusMonitor)
        {
            Apply(proxyStatusMonitor.Status);
            proxyStatusMonitor.Changed += Apply;
        }

        private static void Apply(ProxyStatus status)
        {
            HttpClient.DefaultProxy = status.IsEnabled ? new WebProxy(status.Host, status.Port) : new WebProxy();
        }
    }
}
