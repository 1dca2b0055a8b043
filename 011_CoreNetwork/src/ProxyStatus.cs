namespace Core.Network
{
    /// <summary>
    /// The device's proxy: its host and port, and whether one is set at all.
    /// </summary>
    public class ProxyStatus
    {
        public ProxyStatus(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }
        public int Port { get; }

        /// <summary>
        /// A proxy is in use when it has a host and a valid port; ("", -1) means none.
        /// </summary>
        public bool IsEnabled => !string.IsNullOrEmpty(Host) && Port > 0;
    }
}
