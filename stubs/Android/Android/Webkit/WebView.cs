// Stand-in for Android.Webkit's WebView on a host without a renderer: loading a URL fetches the
// page over HTTP (keeping cookies, following redirects through ShouldOverrideUrlLoading) and
// reports to the WebViewClient on the main looper what a device reports: HTTP errors, load errors,
// the page becoming visible and the page finishing. Nothing is drawn and no script runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Io = -7,
        Timeout = -8,
        RedirectLoop = -9,
        UnsupportedScheme = -10,
        BadUrl = -12,
    }

    public interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
        bool IsForMainFrame { get; }
        bool IsRedirect { get; }
        bool HasGesture { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(string url, bool isRedirect)
        {
            Url = Android.Net.Uri.Parse(url);
            IsRedirect = isRedirect;
        }

        public Android.Net.Uri Url { get; }
        public string Method => "GET";
        public bool IsForMainFrame => true;
        public bool IsRedirect { get; }
        public bool HasGesture => false;
        public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
    }

    [Register("android/webkit/WebResourceResponse", DoNotGenerateAcw = true)]
    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, System.IO.Stream data)
        {
            MimeType = mimeType;
            Encoding = encoding;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            ResponseHeaders = responseHeaders;
            Data = data;
        }

        public string MimeType { get; }
        public string Encoding { get; }
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        public IDictionary<string, string> ResponseHeaders { get; }
        public System.IO.Stream Data { get; }
    }

    [Register("android/webkit/WebResourceError", DoNotGenerateAcw = true)]
    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(ClientError errorCode, string description)
        {
            ErrorCode = errorCode;
            DescriptionFormatted = description;
        }

        public ClientError ErrorCode { get; }
        public string DescriptionFormatted { get; }
    }

    [Register("android/webkit/WebViewClient", DoNotGenerateAcw = true)]
    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }
        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
#pragma warning disable CS0618
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
#pragma warning restore CS0618
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnPageCommitVisible(WebView view, string url) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    [Register("android/webkit/WebChromeClient", DoNotGenerateAcw = true)]
    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        [Register("android/webkit/WebChromeClient$FileChooserParams", DoNotGenerateAcw = true)]
        public abstract class FileChooserParams : Java.Lang.Object
        {
            public abstract Intent CreateIntent();
        }
    }

    /// <summary>The cookies of every web view in the process, as on a device.</summary>
    [Register("android/webkit/CookieManager", DoNotGenerateAcw = true)]
    public sealed class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        internal readonly CookieContainer Cookies = new CookieContainer();

        /// <summary>
        /// GetCookieHeader gives an empty string when no cookie matches the URL, whereas Android's
        /// CookieManager.getCookie returns null in that case.
        /// </summary>
        public string GetCookie(string url) => Cookies.GetCookieHeader(new System.Uri(url));
        public void SetCookie(string url, string value) => Cookies.SetCookies(new System.Uri(url), value);

    }

    [Register("android/webkit/WebView", DoNotGenerateAcw = true)]
    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// A fixed string here, while a device's default user agent names the device model, its
        /// WebView build and a Chrome version.
        /// </summary>
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 (KHTML, like Gecko) Mobile";
    }

    public class WebView : ViewGroup
    {
        const int MaxRedirects = 20;
        static readonly HttpClient http = new HttpClient(new SocketsHttpHandler {
            AllowAutoRedirect = false,
            CookieContainer = CookieManager.Instance.Cookies,
        });

        readonly Handler main = new Handler(Looper.MainLooper);
        WebViewClient client = new WebViewClient();
        int generation;

        public WebView(Context context) : base(context) { }
        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Url { get; private set; }

        /// <summary>The view's settings; its user agent goes with each page it loads.</summary>
        public WebSettings Settings { get; } = new WebSettings();

        public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();
        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
        public WebChromeClient WebChromeClient { get; private set; }

        public void LoadUrl(string url) => Load(url, false, ++generation, 0);
        public void Reload() => LoadUrl(Url);
        public void StopLoading() => generation++;

        void Load(string url, bool isRedirect, int load, int redirects)
        {
            Url = url;
            var request = new WebResourceRequest(url, isRedirect);
            Task.Run(async () => {
                try {
                    using var message = new HttpRequestMessage(HttpMethod.Get, url);
                    message.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
                    var response = await http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead);
                    main.Post(() => Loaded(request, response, load, redirects));
                } catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is TaskCanceledException || e is UriFormatException) {
                    // A failed DNS lookup arrives as an HttpRequestException and so is reported as
                    // Connect, whereas a device reports HostLookup for it.
                    var code = e is TaskCanceledException ? ClientError.Timeout
                        : e is InvalidOperationException || e is UriFormatException ? ClientError.BadUrl
                        : ClientError.Connect;
                    main.Post(() => {
                        if (load != generation)
                            return;
                        client.OnReceivedError(this, request, new WebResourceError(code, "net::ERR " + e.Message));
                        client.OnPageFinished(this, url);
                    });
                }
            });
        }

        void Loaded(WebResourceRequest request, HttpResponseMessage response, int load, int redirects)
        {
            if (load != generation)
                return;
            var url = request.Url.ToString();
            var status = (int)response.StatusCode;
            var location = response.Headers.Location;
            if (status >= 300 && status < 400 && location != null) {
                var target = new System.Uri(new System.Uri(url), location).ToString();
                if (redirects >= MaxRedirects) {
                    client.OnReceivedError(this, request, new WebResourceError(ClientError.RedirectLoop, "net::ERR_TOO_MANY_REDIRECTS"));
                    client.OnPageFinished(this, url);
                } else if (!client.ShouldOverrideUrlLoading(this, new WebResourceRequest(target, true))) {
                    Load(target, true, load, redirects + 1);
                }
                return;
            }
            if (status >= 400) {
                var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(",", h.Value));
                client.OnReceivedHttpError(this, request, new WebResourceResponse(response.Content.Headers.ContentType?.MediaType,
                    response.Content.Headers.ContentType?.CharSet, status, response.ReasonPhrase, headers, response.Content.ReadAsStream()));
            }
            client.OnPageCommitVisible(this, url);
            client.OnPageFinished(this, url);
        }
    }
}
