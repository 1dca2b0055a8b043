/*
 * Turns the collected configuration into a MessageHandlerBasedHttpService. The message handler is
 * created once per Build from the proxy, decompression, host and redirect settings. The lambda
 * applies timeout, caching, user-agent and default headers to each per-request client.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Telrania.Http
{
    public abstract class MessageHandlerBasedHttpServiceBuilder : HttpServiceBuilder
    {
        protected override IHttpService BuildInternal(BuildConfiguration configuration)
        {
            return new MessageHandlerBasedHttpService(
                CreateMessageHandler(configuration.Proxy, configuration.DecompressionMethods, configuration.UntrustedHosts, configuration.FollowRedirects), 
                client =>
                {
                    // The lambda reads configuration each time it runs, so builder calls made
                    // after Build change how later clients are set up, while handler settings stay
                    // fixed.
                    if (configuration.TimeoutDuration.HasValue)
                    {
                        client.Timeout = configuration.TimeoutDuration.Value;
                    }

                    if (configuration.CachingDisabled)
                    {
                        client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                        {
                            NoCache = true,
                            NoStore = true
                        };
                    }

                    if (configuration.UserAgentValue != null)
                    {
                        // DefaultRequestHeaders.Add validates the value, so a malformed user agent
                        // throws when a request first creates its client.
                        client.DefaultRequestHeaders.Add("User-Agent", configuration.UserAgentValue);
                    }

                    foreach (var header in configuration.DefaultHeaders)
                    {
                        client.DefaultRequestHeaders.Add(header.name, header.value);
                    }
                });
        }

        protected abstract HttpMessageHandler CreateMessageHandler(Uri proxy, DecompressionMethods decompressionMethods, bool allowUntrustedHosts, bool followRedirects);
    }
}
