using System;
using Android.Content;
using Core.Network;
using Core.Threading;

namespace ZALVETIA.Android.Common
{
    /// <summary>
    /// Reads the device's HTTP proxy from the system properties that Android sets from its proxy
    /// settings, and again whenever the network changes; a change is reported on the given thread.
    /// </summary>
    public class ProxyStatusMonitor : IProxyStatusMonitor
    {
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
            var host = Java.Lang.JavaSystem.GetProperty("http.proxyHost");
            if (string.IsNullOrEmpty(host))
            {
                return new ProxyStatus(string.Empty, -1);
            }

            return new ProxyStatus(host, int.TryParse(Java.Lang.JavaSystem.GetProperty("http.proxyPort"), out var port) ? port : 80);
        }
    }
}
