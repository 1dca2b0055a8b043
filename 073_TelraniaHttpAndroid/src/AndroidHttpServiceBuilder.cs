/*
 * Turns a BuildConfiguration into an AndroidHttpService backed by a client derived from one lazily
 * created static OkHttpClient, which every builder instance shares. BuildInternal adds application
 * interceptors that wrap non-IO exceptions and inflate raw deflate bodies. It adds network
 * interceptors that first append default headers and then replace the User-Agent, Cache-Control
 * and Accept-Encoding headers. Timeouts, redirects and proxy are set on the same builder. An
 * optional caller-supplied modifier runs last, so its changes win over everything configured here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Java.Net;
using Java.Security;
using Java.Util.Concurrent;
using Javax.Net.Ssl;
using Telrania.Http.Request;
using Square.OkHttp3;
using Square.OkIO;

namespace Telrania.Http.Android
{
    using Response = Square.OkHttp3.Response;

    public class AndroidHttpServiceBuilder : HttpServiceBuilder
    {
        private static OkHttpClient _okHttpClientSingleton;
        /// <summary>
        /// Receives the fully configured builder and returns the builder that is actually built, so
        /// it may also replace it.
        /// </summary>
        private readonly Func<OkHttpClient.Builder, OkHttpClient.Builder> _builderModifier;

        public AndroidHttpServiceBuilder()
        {
        }

        public AndroidHttpServiceBuilder(Func<OkHttpClient.Builder, OkHttpClient.Builder> builderModifier)
        {
            _builderModifier = builderModifier;
        }

        protected override IHttpService BuildInternal(BuildConfiguration configuration)
        {
            _okHttpClientSingleton ??= new OkHttpClient();
            var builder = _okHttpClientSingleton.NewBuilder();

            // Added first, this is the outermost application interceptor, so exceptions from the
            // deflate interceptor and the network layer pass through it.
            builder.AddInterceptor(ExceptionsWrapperInterceptor);
            builder.FollowRedirects(configuration.FollowRedirects);
            // One flag controls both ordinary redirects and redirects that switch between HTTP and
            // HTTPS.
            builder.FollowSslRedirects(configuration.FollowRedirects);

            if (configuration.TimeoutDuration.HasValue)
            {
                // For example, a 90 second TimeoutDuration becomes 90000 milliseconds.
                // AndroidHttpService replaces this value again for any request with its own
                // non-zero Timeout.
                builder.CallTimeout((long)configuration.TimeoutDuration.Value.TotalMilliseconds, TimeUnit.Milliseconds);
            }
            if (configuration.Proxy != null)
            {
                // Only Host and Port are taken from the configuration, and the proxy is always of
                // HTTP type.
                builder.Proxy(new Java.Net.Proxy(Java.Net.Proxy.Type.Http,
                    new InetSocketAddress(configuration.Proxy.Host, configuration.Proxy.Port)));
            }
            if (configuration.DefaultHeaders.Any())
            {
                // As a network interceptor this runs for each network request. Because it appends,
                // a header name that is already present gets an extra value.
                builder.AddNetworkInterceptor((chain) => AddHeadersInterceptor(chain, configuration.DefaultHeaders));
            }

            // Headers collected here replace same-named headers instead of being appended. Both
            // Cache-Control entries survive because they are grouped by name and added together.
            var overrideHeaders = new List<(string name, string value)>();
            if (configuration.UserAgentValue != null)
            {
                overrideHeaders.Add(("User-Agent", configuration.UserAgentValue));
            }
            if (configuration.CachingDisabled)
            {
                overrideHeaders.Add(("Cache-Control", "no-cache"));
                overrideHeaders.Add(("Cache-Control", "no-store"));
            }
            SetupDecompressionHeaders(configuration.DecompressionMethods, overrideHeaders);

            // HasFlag is true for any combination that includes Deflate, unlike the exact-value
            // switch in SetupDecompressionHeaders.
            if (configuration.DecompressionMethods.HasFlag(DecompressionMethods.Deflate))
            {
                builder.AddInterceptor(DeflateContentDecodingInterceptor);
            }

            // Registered after the default-header interceptor, this one sees the request that
            // interceptor produced, so an override wins over a default header of the same name.
            builder.AddNetworkInterceptor((chain) => OverrideHeadersInterceptor(chain, overrideHeaders));

            if (configuration.UntrustedHosts)
            {
                SetToTrustAllHosts(builder);
            }

            if (_builderModifier != null)
            {
                builder = _builderModifier(builder);
            }
            return new AndroidHttpService(builder.Build());
        }
        
        private static void SetupDecompressionHeaders(DecompressionMethods decompressionMethods, List<(string name, string value)> headersList)
        {
            // Only these four exact values add a header. Any other combination, such as one that
            // includes Brotli, leaves Accept-Encoding unchanged.
            switch (decompressionMethods)
            {
                case DecompressionMethods.None:
                    headersList.Add(("Accept-Encoding", "identity"));
                    break;
                    
                case DecompressionMethods.GZip:
                    headersList.Add(("Accept-Encoding", "gzip"));
                    break;
                    
                case DecompressionMethods.Deflate:
                    headersList.Add(("Accept-Encoding", "deflate"));
                    break;
                        
                case DecompressionMethods.GZip | DecompressionMethods.Deflate:
                    headersList.Add(("Accept-Encoding", "gzip,deflate"));
                    break;
            }
        }

        /// <summary>
        /// Java.IO.IOException passes through unchanged. Any other exception is wrapped, so the
        /// failure reaches OkHttp as an IOException and the original stays available in
        /// IOExceptionWrapper.InnerException.
        /// </summary>
        private Response ExceptionsWrapperInterceptor(IInterceptorChain chain)
        {
            try
            {
                return chain.Proceed(chain.Request());
            }
            catch (Java.IO.IOException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new IOExceptionWrapper(ex);
            }
        }

        private static Response DeflateContentDecodingInterceptor(IInterceptorChain chain)
        {
            var originalResponse = chain.Proceed(chain.Request());
            // Decoding starts only when a Content-Encoding value equals "deflate" exactly.
            if (originalResponse.Headers("Content-Encoding").Contains("deflate"))
            {
                var innerContentLength = -1L;
                // The Inflater is created with nowrap set, so it reads raw deflate data without a
                // zlib header. Data is decompressed lazily as the body is read.
                var decompressedSource = new InflaterSource(originalResponse.Body().Source(), new Java.Util.Zip.Inflater(true));
                // Both headers describe the compressed bytes, so they are removed. The -1 length
                // marks the new body's size as unknown.
                var headers = originalResponse.Headers().NewBuilder().RemoveAll("Content-Encoding").RemoveAll("Content-Length").Build();
                originalResponse = originalResponse.NewBuilder()
                    .Headers(headers)
                    .Body(ResponseBody.Create(OkIO.Buffer(decompressedSource), originalResponse.Body().ContentType(), innerContentLength))
                    .Build();
            }

            return originalResponse;
        }

        private Response AddHeadersInterceptor(IInterceptorChain interceptorChain, List<(string name, string value)> headersToAdd)
        {
            var request = interceptorChain.Request().NewBuilder();
            foreach (var (name, value) in headersToAdd)
            {
                request.AddHeader(name, value);
            }
            return interceptorChain.Proceed(request.Build());
        }

        private Response OverrideHeadersInterceptor(IInterceptorChain interceptorChain, List<(string name, string value)> headersToOverride)
        {
            var request = interceptorChain.Request().NewBuilder();
            // For example, an existing "Cache-Control: max-age=0" is removed once for the group,
            // and then "no-cache" and "no-store" are both added.
            foreach (var nameGrouping in headersToOverride.GroupBy(h => h.name))
            {
                request.RemoveHeader(nameGrouping.Key);
                foreach (var (name, value) in nameGrouping)
                {
                    request.AddHeader(name, value);
                }
            }
            return interceptorChain.Proceed(request.Build());
        }

        private static void SetToTrustAllHosts(OkHttpClient.Builder builder)
        {
            var sslContext = SSLContext.GetInstance("TLSv1.2");
            var trustAllCert = new TrustAllManager();
            sslContext.Init(null, new ITrustManager[] { trustAllCert }, new SecureRandom());
            builder.SslSocketFactory(sslContext.SocketFactory, trustAllCert);
            builder.HostnameVerifier((s, session) => true);
        }

        private class TrustAllManager : X509ExtendedTrustManager
        {
            public override void CheckClientTrusted(Java.Security.Cert.X509Certificate[] chain, string authType, Java.Net.Socket socket) { }

            public override void CheckClientTrusted(Java.Security.Cert.X509Certificate[] chain, string authType, SSLEngine engine) { }

            public override void CheckServerTrusted(Java.Security.Cert.X509Certificate[] chain, string authType, Java.Net.Socket socket) { }

            public override void CheckServerTrusted(Java.Security.Cert.X509Certificate[] chain, string authType, SSLEngine engine) { }

            public override void CheckClientTrusted(Java.Security.Cert.X509Certificate[] chain, string authType) { }

            public override void CheckServerTrusted(Java.Security.Cert.X509Certificate[] chain, string authType) { }

            public override Java.Security.Cert.X509Certificate[] GetAcceptedIssuers() => Array.Empty<Java.Security.Cert.X509Certificate>();
        }
    }

    internal class IOExceptionWrapper : Java.IO.IOException
    {
        public IOExceptionWrapper(Exception exception)
        {
            InnerException = exception;
        }

        /// <summary>
        /// The property hides the base one with new, so the wrapped exception is visible only
        /// through a reference typed as IOExceptionWrapper.
        /// </summary>
        public new System.Exception InnerException { get; }
    }
}
