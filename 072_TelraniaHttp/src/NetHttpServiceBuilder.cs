/*
 * Creates the HttpClientHandler behind the message-handler service, optionally from a
 * caller-supplied factory, and applies the decompression, redirect and proxy settings to it.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Telrania.Http
{
    public class NetHttpServiceBuilder : MessageHandlerBasedHttpServiceBuilder
    {
        private readonly Func<HttpClientHandler> _handlerFactory;

        public NetHttpServiceBuilder()
        { }
        
        public NetHttpServiceBuilder(Func<HttpClientHandler> handlerFactory)
        {
            _handlerFactory = handlerFactory;
        }
        
        protected override HttpMessageHandler CreateMessageHandler(Uri proxy, DecompressionMethods decompressionMethods, bool allowUntrustedHosts, bool followRedirects)
        {
            // With no factory, or a factory that returns null, a default HttpClientHandler is
            // used. A handler from the factory still has its decompression and redirect settings
            // overwritten.
            var httpClientHandler = _handlerFactory?.Invoke()
                ?? new HttpClientHandler();
            
            httpClientHandler.AutomaticDecompression = decompressionMethods;
            httpClientHandler.AllowAutoRedirect = followRedirects;

            if (proxy != null)
            {
                // UseProxy is set only when a proxy was configured; otherwise the handler keeps
                // its own proxy defaults.
                httpClientHandler.UseProxy = true;
                httpClientHandler.Proxy = new WebProxy(proxy);
            }

            if (allowUntrustedHosts)
            {
#pragma warning disable CA5359
                httpClientHandler.ServerCertificateCustomValidationCallback = (message, certificate, chain, sslPolicyErrors) => true;
#pragma warning restore CA5359
            }

            return httpClientHandler;
        }
    }
}
