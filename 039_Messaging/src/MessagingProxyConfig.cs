/*
 * Immutable pair of proxy host and port, stored exactly as given.
 */
namespace Messaging
{
	public class MessagingProxyConfig
	{
		public string Host { get; }

		public int Port { get; }

		public MessagingProxyConfig(string proxyHost, int proxyPort)
		{
			Host = proxyHost;
			Port = proxyPort;
		}
	}
}
