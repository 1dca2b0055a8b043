/*
 * Implements IProxyStatusMonitor with one status object, created once, and a Changed event this
 * class never raises.
 */
namespace Core.Network
{
    public class ProxyStatusMonitorStub : IProxyStatusMonitor
    {
        public ProxyStatus Status => _status;

        private readonly ProxyStatus _status = new ProxyStatus(string.Empty, -1);

        /// <summary>
        /// The empty default handler keeps the event delegate non-null even with no subscribers.
        /// </summary>
        public event System.Action<ProxyStatus> Changed = i => { };
    }
}
