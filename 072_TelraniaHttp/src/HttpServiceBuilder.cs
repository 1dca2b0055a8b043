/*
 * Collects HTTP client settings and decorator factories through fluent calls. Build then asks the
 * subclass to create the base service from the collected configuration and wraps it in layers. The
 * same configuration object is passed to every Build call, so settings made later also reach any
 * subclass that keeps a reference to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Telrania.Http.Decorators;

namespace Telrania.Http
{
    public abstract class HttpServiceBuilder
    {
        private readonly List<(Func<IHttpService, IHttpService> Decorate, int Order)> _decorators =
            new List<(Func<IHttpService, IHttpService> Decorate, int Order)>();

        private readonly BuildConfiguration _configuration = new BuildConfiguration();

        public IHttpService Build()
        {
            IHttpService httpService = BuildInternal(_configuration);
            httpService = new MetronomeDecorator(httpService);

            // OrderBy is ascending and stable: lower priorities wrap first and end up inner, and
            // equal priorities keep insertion order. With priorities 5 and 1, the priority-1
            // decorator wraps the MetronomeDecorator and the priority-5 one wraps that, so calls
            // enter the priority-5 layer first.
            foreach (var decorator in _decorators.OrderBy(x => x.Order))
            {
                httpService = decorator.Decorate(httpService);
            }

            return httpService;
        }

        public HttpServiceBuilder AutomaticDecompression(DecompressionMethods decompressionMethods)
        { 
            _configuration.DecompressionMethods = decompressionMethods;
            return this;
        }

        public HttpServiceBuilder AllowUntrustedHosts()
        {
            _configuration.UntrustedHosts = true;
            return this;
        }

        public HttpServiceBuilder DisableCaching()
        {
            _configuration.CachingDisabled = true;
            return this;
        }

        public HttpServiceBuilder DisableAutoRedirects()
        {
            _configuration.FollowRedirects = false;
            return this;
        }

        public HttpServiceBuilder DefaultHeader(string headerName, string headerValue)
        {
            // Entries are appended, so repeating a header name adds it again.
            _configuration.DefaultHeaders.Add((headerName, headerValue));
            return this;
        }

        public HttpServiceBuilder Timeout(TimeSpan duration)
        {
            _configuration.TimeoutDuration = duration;
            return this;
        }

        public HttpServiceBuilder UserAgent(string userAgent)
        {
            _configuration.UserAgentValue = userAgent;
            return this;
        }

        public HttpServiceBuilder UseProxy(string host, int port)
        {
            // The proxy address always uses the http scheme, and the port is formatted with the
            // invariant culture.
            _configuration.Proxy = new Uri($"http://{host}:{port.ToString(CultureInfo.InvariantCulture)}");
            return this;
        }

        public HttpServiceBuilder Decorate(Func<IHttpService, IHttpService> decorate, int decorationPriority)
        {
            _decorators.Add((decorate, decorationPriority));
            return this;
        }

        protected abstract IHttpService BuildInternal(BuildConfiguration configuration);

        protected class BuildConfiguration
        {
            /// <summary>
            /// Defaults: redirects are followed and deflate plus gzip decompression is on; the
            /// other flags start false and the references start null.
            /// </summary>
            public bool FollowRedirects = true;

            public DecompressionMethods DecompressionMethods = DecompressionMethods.Deflate | DecompressionMethods.GZip;

            public bool CachingDisabled;

            public bool UntrustedHosts;

            public readonly List<(string name, string value)> DefaultHeaders = new List<(string name, string value)>();

            public string UserAgentValue;

            /// <summary>
            /// Null leaves the client's own timeout untouched.
            /// </summary>
            public TimeSpan? TimeoutDuration;

            public Uri Proxy;
        }
    }
}
