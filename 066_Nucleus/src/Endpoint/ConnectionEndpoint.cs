/*
 * Immutable connection settings in which every With* method returns a new instance with one group
 * of values replaced. The instance it is called on is never changed. All copies pass null for
 * Proxy but keep ProxyHost and ProxyPort, and all of them share the same ExtraParams dictionary
 * instance.
 */
using System;
using System.Collections.Generic;

using Nucleus.Dto;

namespace Nucleus.Endpoint
{
    class ConnectionEndpoint : IConnectionEndpoint
	{
		public string Host { get; }
		public int Port { get; }
        public bool Secure { get; }
		public string Destination { get; }
		public string SessionId { get; }
        public string AccessToken { get; }
        public Uri AuthUri { get; }

		/// <summary>
		/// The scheme follows Secure and is http or https, never ws or wss; for example, Secure
		/// true, host "h", port 443 and destination "/ws" produce an https URI for h with path /ws.
		/// </summary>
		public Uri Uri => new UriBuilder(UriSchemeFrom(Secure), Host, Port, Destination).Uri;
        
        public ClientInfo ClientInfo { get; }
        public Dictionary<string, string> ExtraParams { get; }        
        public string ProxyHost { get; }
        public int ProxyPort { get; }
        public System.Net.IWebProxy Proxy { get; }        
        /// <summary>
        /// Both parts are required: an empty host or a port of zero or less means no proxy.
        /// </summary>
        public bool HasProxy => !string.IsNullOrEmpty(ProxyHost) && ProxyPort > 0;

		private static string UriSchemeFrom(bool secured) => secured ? Constants.HttpsUriScheme : Constants.HttpUriScheme;

        /// <summary>
        /// Only the session changes; the dictionary reference is carried over, so later edits to
        /// ExtraParams show up in both copies.
        /// </summary>
        public IConnectionEndpoint WithSession(string sessionId) =>
            new ConnectionEndpoint(Host, 
                Port, 
                Secure, 
                Destination, 
                sessionId, 
                AccessToken, 
                AuthUri,
                ClientInfo,
                ExtraParams,
                null,
                ProxyHost,
                ProxyPort);

		public IConnectionEndpoint WithAddress(string address, string sessionId)
		{
			var hostPort = address.Split(':');
			var host = hostPort[0];
			var port = int.Parse(hostPort[1]);

            return new ConnectionEndpoint(host,
                port,
                Secure,
                Destination,
                sessionId,
                AccessToken,
                AuthUri,
                ClientInfo,
                ExtraParams,
                null,
                ProxyHost,
                ProxyPort);
        }

        /// <summary>
        /// The given dictionary is stored as it is and not copied.
        /// </summary>
        public IConnectionEndpoint WithExtraParams(Dictionary<string, string> extraParams) =>
            new ConnectionEndpoint(Host,
                Port,
                Secure,
                Destination,
                SessionId,
                AccessToken,
                AuthUri,
                ClientInfo,
                extraParams,
                null, 
                ProxyHost,
                ProxyPort);
        
        public IConnectionEndpoint WithClientInfo(ClientInfo clientInfo) =>
            new ConnectionEndpoint(Host,
                Port,
                Secure,
                Destination,
                SessionId,
                AccessToken,
                AuthUri,
                clientInfo,
                ExtraParams,
                null,
                ProxyHost,
                ProxyPort);
        
        /// <summary>
        /// Sets only ProxyHost and ProxyPort; HasProxy then depends on these two values.
        /// </summary>
        public IConnectionEndpoint WithProxy(string host, int port) =>
            new ConnectionEndpoint(Host,
                Port,
                Secure,
                Destination,
                SessionId,
                AccessToken,
                AuthUri,
                ClientInfo,
                ExtraParams,
                null,
                host,
                port);
        
        /// <summary>
        /// Stores every argument exactly as given, with no validation or copying.
        /// </summary>
        public ConnectionEndpoint(string host, 
            int port, 
            bool secure,
            string destination,
            string sessionId,
            string accessToken,
            Uri authUri,
            ClientInfo clientInfo,
            Dictionary<string, string> extraParams,
            System.Net.IWebProxy proxy,
            string proxyHost,
            int proxyPort)
		{
			Host = host;
			Port = port;
            Secure = secure;            
			Destination = destination;
			SessionId = sessionId;

            AccessToken = accessToken;
            AuthUri = authUri;
            
            ClientInfo = clientInfo;
            ExtraParams = extraParams;

            ProxyHost = proxyHost;
            ProxyPort = proxyPort;
            Proxy = proxy;
        }        
    }
}
