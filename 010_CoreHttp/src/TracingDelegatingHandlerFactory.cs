/*
 * Wraps any inner handler in a TracingHttpClientHandler, so requests through it are timed and
 * logged.
 */
using System.Net.Http;
using Core.Http.Dev;

namespace Core.Http
{
    public class TracingDelegatingHandlerFactory : IDelegatingHandlerFactory
    {
        public DelegatingHandler Create(HttpMessageHandler innerHandler)
        {
            return new TracingHttpClientHandler { InnerHandler = innerHandler };
        }
    }
}
