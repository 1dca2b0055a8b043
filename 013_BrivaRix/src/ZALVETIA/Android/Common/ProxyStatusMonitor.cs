using System;
using System.Net;
using Android.Content;
using Core.Network;
using Core.Threading;

namespace ZALVETIA.Android.Common
{
    /// <summary>
    /// Reads the device's HTTP proxy from the system settings, and again whenever the network
    /// changes; a change is reported on the given thread.
    /// </summary>
    public class ProxyStatusMonitor : IProxyStatusMonitor
    {
        /// <summary>
        /// Only asked which proxy it would go through; never called.
        /// </summary>
        private static readonly Uri ProbeUri = new Uri("http://proxy-probe.invalid/");

        private readonly IThreadEnvironment _threadEnvironment;

        public ProxyStatusMonitor(Context context, IThreadEnvironment threadEnvironment, INetworkStatusMonitor networkStatusMonitor)
        {
            _threadEnvironment = threadEnvironment;
            Status = ReadStatus();
            networkStatusMonitor.Changed += _ => Update();
        }

        public ProxyStatus Status { get; private set; }

        public event Action<ProxyStatus> Changed;

        private void Update()
        {
            var status = ReadStatus();
            if (status.Host == Status.Host && status.Port == Status.Port)
            {
                return;
            }

            Status = status;
            _threadEnvironment.MarshalAsync(() => Changed?.Invoke(status));
        }

        private static ProxyStatus ReadStatus()
        {
            var proxy = WebRequest.GetSystemWebProxy()?.GetProxy(ProbeUri);
            if (proxy == null || proxy == ProbeUri)
            {
                return new ProxyStatus(string.Empty, -1);
            }

            return new ProxyStatus(proxy.Host, proxy.Port);
        }
    }
}
