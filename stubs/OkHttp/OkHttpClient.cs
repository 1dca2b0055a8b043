// Stand-in for OkHttp's client and calls. A call runs the client's interceptors, then OkHttp's
// bridge (transparent gzip, default User-Agent), then the network interceptors, and last sends the
// request with .NET's HttpClient. A client built from another one by NewBuilder shares its
// connections unless a connection setting (redirects, proxy, TLS) changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Java.Util.Concurrent;
using Javax.Net.Ssl;
using Square.OkIO;

namespace Square.OkHttp3
{
    public interface IInterceptorChain : IJavaObject
    {
        Request Request();
        Response Proceed(Request request);
    }

    public interface ICall : IJavaObject
    {
        Request Request();
        Response Execute();
        Task<Response> ExecuteAsync();
        void Cancel();
        bool IsCanceled { get; }
    }

    [Register("okhttp3/OkHttpClient", DoNotGenerateAcw = true)]
    public class OkHttpClient : Java.Lang.Object
    {
        readonly Builder settings;
        readonly Lazy<HttpMessageInvoker> invoker;

        public OkHttpClient() : this(new Builder()) { }

        OkHttpClient(Builder builder)
        {
            settings = builder.Copy();
            invoker = builder.SharedInvoker ?? new Lazy<HttpMessageInvoker>(CreateInvoker);
        }

        public Builder NewBuilder() => settings.Copy(invoker);
        public ICall NewCall(Request request) => new RealCall(this, request);

        HttpMessageInvoker CreateInvoker()
        {
            var handler = new SocketsHttpHandler {
                AllowAutoRedirect = settings.FollowRedirectsValue,
                AutomaticDecompression = DecompressionMethods.None,
                UseCookies = false,
            };
            // Only an HTTP proxy is used. A SOCKS proxy, or no proxy set, turns proxying off,
            // where OkHttp connects through SOCKS and, with no proxy set, asks the default
            // ProxySelector.
            if (settings.ProxyValue?.Address is Java.Net.InetSocketAddress address && settings.ProxyValue.ProxyType == Java.Net.Proxy.Type.Http)
                handler.Proxy = new WebProxy(address.HostName, address.Port);
            else
                handler.UseProxy = false;
            var trustManager = settings.TrustManagerValue;
            if (trustManager != null) {
                var verifier = settings.HostnameVerifierValue;
                handler.SslOptions.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => {
                    if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
                        return false;
                    var certificates = (chain?.ChainElements.Select(e => new Java.Security.Cert.X509Certificate(e.Certificate))
                        ?? new[] { new Java.Security.Cert.X509Certificate(new X509Certificate2(certificate)) }).ToArray();
                    try {
                        trustManager.CheckServerTrusted(certificates, "RSA");
                    } catch (Java.Security.Cert.CertificateException) {
                        return false;
                    }
                    // The hostname verifier is asked only when .NET reports a name mismatch, and
                    // it gets a null session; OkHttp calls it on every TLS connection with the
                    // real session.
                    return !errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch)
                        || (verifier != null && verifier((sender as HttpRequestMessage)?.RequestUri?.Host, null));
                };
            }
            return new HttpMessageInvoker(handler, true);
        }

        internal Response Send(Request request, CancellationToken token)
        {
            var message = new HttpRequestMessage(new HttpMethod(request.MethodValue), request.UrlValue);
            var body = request.BodyValue;
            if (body != null) {
                message.Content = new ByteArrayContent(body.Content);
                if (body.ContentTypeValue != null)
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", body.ContentTypeValue.ToString());
            }
            foreach (var (name, value) in request.HeadersValue.Pairs) {
                if (body?.ContentTypeValue != null && name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!message.Headers.TryAddWithoutValidation(name, value))
                    (message.Content ??= new ByteArrayContent(Array.Empty<byte>())).Headers.TryAddWithoutValidation(name, value);
            }

            HttpResponseMessage response;
            try {
                response = invoker.Value.Send(message, token);
            } catch (OperationCanceledException) {
                throw new Java.IO.IOException("Canceled");
            } catch (HttpRequestException e) {
                throw new Java.IO.IOException(e.Message, new Java.Lang.Throwable(e.InnerException?.Message ?? e.Message));
            }

            var headers = response.Headers.Concat(response.Content.Headers)
                .SelectMany(h => h.Value.Select(v => (h.Key, v)));
            var stream = response.Content.ReadAsStream(token);
            var length = response.Content.Headers.ContentLength ?? -1;
            var responseBody = ResponseBody.Create(Square.OkIO.OkIO.Buffer(new StreamSource(stream)), MediaType.Parse(response.Content.Headers.ContentType?.ToString()), length);
            return new Response(request, (int)response.StatusCode, response.ReasonPhrase ?? "", new Headers(headers), responseBody);
        }

        internal IEnumerable<Func<IInterceptorChain, Response>> Stages(RealCall call)
        {
            foreach (var interceptor in settings.Interceptors)
                yield return interceptor;
            // No retry-and-follow-up stage runs here, because HttpClient follows redirects inside
            // Send. Network interceptors therefore see one exchange per call, not one per redirect
            // hop as in OkHttp.
            yield return Bridge;
            foreach (var interceptor in settings.NetworkInterceptors)
                yield return interceptor;
            yield return chain => Send(chain.Request(), call.Token);
        }

        internal long CallTimeoutMillis => settings.CallTimeoutMillis;

        /// <summary>
        /// Asks for gzip where the caller named no encoding, and then hands back the body
        /// decompressed, as the caller did not ask for an encoding.
        /// </summary>
        static Response Bridge(IInterceptorChain chain)
        {
            var request = chain.Request();
            var builder = request.NewBuilder();
            var transparentGzip = request.Header("Accept-Encoding") == null && request.Header("Range") == null;
            if (transparentGzip)
                builder.Header("Accept-Encoding", "gzip");
            // Only these two headers are added. OkHttp's bridge also sets Host, Connection,
            // cookies and the body's Content-Type and Content-Length, and its User-Agent carries
            // the full version.
            if (request.Header("User-Agent") == null)
                builder.Header("User-Agent", "okhttp/4");
            var response = chain.Proceed(builder.Build());
            if (!transparentGzip || !"gzip".Equals(response.Header("Content-Encoding"), StringComparison.OrdinalIgnoreCase) || response.Body() == null)
                return response;
            var body = response.Body();
            var gzip = new GZipStream(body.ByteStream(), CompressionMode.Decompress);
            var headers = response.Headers().NewBuilder().RemoveAll("Content-Encoding").RemoveAll("Content-Length").Build();
            return response.NewBuilder()
                .Headers(headers)
                .Body(ResponseBody.Create(new StreamSource(gzip), body.ContentType(), -1))
                .Build();
        }

        public sealed class Builder : Java.Lang.Object
        {
            internal readonly List<Func<IInterceptorChain, Response>> Interceptors = new List<Func<IInterceptorChain, Response>>();
            internal readonly List<Func<IInterceptorChain, Response>> NetworkInterceptors = new List<Func<IInterceptorChain, Response>>();
            internal bool FollowRedirectsValue = true;
            internal bool FollowSslRedirectsValue = true;
            internal long CallTimeoutMillis;
            internal Java.Net.Proxy ProxyValue;
            internal IX509TrustManager TrustManagerValue;
            internal Func<string, ISSLSession, bool> HostnameVerifierValue;
            internal Lazy<HttpMessageInvoker> SharedInvoker;

            public Builder() { }

            internal Builder Copy(Lazy<HttpMessageInvoker> shared = null)
            {
                var copy = new Builder {
                    FollowRedirectsValue = FollowRedirectsValue,
                    FollowSslRedirectsValue = FollowSslRedirectsValue,
                    CallTimeoutMillis = CallTimeoutMillis,
                    ProxyValue = ProxyValue,
                    TrustManagerValue = TrustManagerValue,
                    HostnameVerifierValue = HostnameVerifierValue,
                    SharedInvoker = shared,
                };
                copy.Interceptors.AddRange(Interceptors);
                copy.NetworkInterceptors.AddRange(NetworkInterceptors);
                return copy;
            }

            Builder Connection(Action change)
            {
                change();
                SharedInvoker = null;
                return this;
            }

            public Builder AddInterceptor(Func<IInterceptorChain, Response> interceptor) { Interceptors.Add(interceptor); return this; }
            public Builder AddNetworkInterceptor(Func<IInterceptorChain, Response> interceptor) { NetworkInterceptors.Add(interceptor); return this; }
            public Builder FollowRedirects(bool followRedirects) => Connection(() => FollowRedirectsValue = followRedirects);
            /// <summary>
            /// The stored value is never read when the handler is built, so it only stops
            /// connection sharing. In OkHttp, false stops redirects between HTTP and HTTPS.
            /// </summary>
            public Builder FollowSslRedirects(bool followProtocolRedirects) => Connection(() => FollowSslRedirectsValue = followProtocolRedirects);
            public Builder CallTimeout(long timeout, TimeUnit unit) { CallTimeoutMillis = unit.ToMillis(timeout); return this; }
            public Builder Proxy(Java.Net.Proxy proxy) => Connection(() => ProxyValue = proxy);
            /// <summary>
            /// The socket factory is ignored and only the trust manager is kept, where OkHttp opens
            /// TLS sockets with the given factory.
            /// </summary>
            public Builder SslSocketFactory(SSLSocketFactory sslSocketFactory, IX509TrustManager trustManager) => Connection(() => TrustManagerValue = trustManager);
            public Builder HostnameVerifier(Func<string, ISSLSession, bool> hostnameVerifier) => Connection(() => HostnameVerifierValue = hostnameVerifier);
            public OkHttpClient Build() => new OkHttpClient(this);
        }
    }

    sealed class RealCall : Java.Lang.Object, ICall
    {
        readonly OkHttpClient client;
        readonly Request request;
        readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        int executed;
        bool timedOut;

        internal RealCall(OkHttpClient client, Request request)
        {
            this.client = client;
            this.request = request;
        }

        internal CancellationToken Token => cancellation.Token;
        /// <summary>
        /// A call timeout leaves this false here, while in OkHttp a timed-out call reports itself
        /// canceled.
        /// </summary>
        public bool IsCanceled => cancellation.IsCancellationRequested && !timedOut;
        public Request Request() => request;
        public void Cancel() => cancellation.Cancel();

        public Response Execute()
        {
            if (Interlocked.Exchange(ref executed, 1) != 0)
                throw new Java.Lang.IllegalStateException("Already Executed");
            Timer timer = null;
            if (client.CallTimeoutMillis > 0)
                timer = new Timer(_ => { timedOut = true; cancellation.Cancel(); }, null, client.CallTimeoutMillis, Timeout.Infinite);
            try {
                return new Chain(this, client.Stages(this).ToList(), 0, request).Proceed(request);
            } catch (Java.IO.IOException) when (timedOut) {
                throw new Java.IO.InterruptedIOException("timeout");
            } finally {
                timer?.Dispose();
            }
        }

        public Task<Response> ExecuteAsync() => Task.Run(Execute);

        sealed class Chain : Java.Lang.Object, IInterceptorChain
        {
            readonly RealCall call;
            readonly IList<Func<IInterceptorChain, Response>> stages;
            readonly int index;
            readonly Request request;

            internal Chain(RealCall call, IList<Func<IInterceptorChain, Response>> stages, int index, Request request)
            {
                this.call = call;
                this.stages = stages;
                this.index = index;
                this.request = request;
            }

            public Request Request() => request;

            public Response Proceed(Request request)
            {
                if (call.cancellation.IsCancellationRequested)
                    throw new Java.IO.IOException("Canceled");
                // The returned response is passed on unchecked. OkHttp throws
                // IllegalStateException when an interceptor returns null or a network interceptor
                // calls Proceed other than exactly once.
                return stages[index](new Chain(call, stages, index + 1, request));
            }
        }
    }
}
