/*
 * Read-only view of connection settings (address, session, credentials, auth URI, client info,
 * extra parameters and proxy) together with copy methods that each return an endpoint with one
 * group of values replaced.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Nucleus.Dto;

namespace Nucleus.Endpoint
{
    public interface IConnectionEndpoint
    {
        string Host { get; }        
        int Port { get; }       
        bool Secure { get; }        
        string Destination { get; }      
        string SessionId { get; }
        string AccessToken { get; }
        Uri AuthUri { get; }
        Uri Uri { get; }
        ClientInfo ClientInfo { get; }
        Dictionary<string, string> ExtraParams { get; }

        string ProxyHost { get; }
        int ProxyPort { get; }
        bool HasProxy { get; }
        IWebProxy Proxy { get; }
        
        /// <summary>
        /// Callers must use the returned endpoint, because these methods are declared to return a
        /// new value.
        /// </summary>
        IConnectionEndpoint WithSession(string sessionId);
        IConnectionEndpoint WithAddress(string address, string sessionId);
        IConnectionEndpoint WithExtraParams(Dictionary<string, string> extraParams);
        IConnectionEndpoint WithClientInfo(ClientInfo clientInfo);
        IConnectionEndpoint WithProxy(string host, int port);
    }
}
