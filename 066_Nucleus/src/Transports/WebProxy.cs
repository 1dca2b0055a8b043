/*
 * Minimal IWebProxy that sends every destination through one fixed HTTP proxy URI and never
 * bypasses it.
 */
using System;
using System.Net;

namespace Nucleus.Transports
{
    public class WebProxy : IWebProxy
    {
        private readonly Uri _proxyUri;

        public ICredentials Credentials { get; set; }

        public WebProxy(string host, int port)
        {
            _proxyUri = port == -1 ? new Uri("http://" + host) : new Uri($"http://{host}:{port}");
        }

        public Uri GetProxy(Uri destination)
        {
            return _proxyUri;
        }

        public bool IsBypassed(Uri host)
        {
            return false;
        }
    }
}
