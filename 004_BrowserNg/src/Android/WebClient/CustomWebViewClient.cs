/*
 * Turns WebView callbacks into three events. Navigated fires when a page finishes loading,
 * NavigationFailed fires for HTTP errors on the page's own URL and for network errors on the main
 * frame, and Navigating fires before a URL is loaded so subscribers can take it over by setting
 * Handled. Each event starts with an empty handler, so raising it needs no null check. The page
 * background is set to white once content becomes visible.
 */
using System;
using Android.Graphics;
using Android.Webkit;
using Browser.Ng.Android.Extensions;
using Browser.Ng.Dialogs;
using Browser.Ng.Extensions;
using XLog;
using Object = Java.Lang.Object;

namespace Browser.Ng.Android.WebClient
{
    internal class CustomWebViewClient : WebViewClient
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(CustomWebViewClient));
        private static readonly Color PageBgColor = Color.White;

        /// <summary>
        /// The empty default handler keeps the event non-null even when nobody subscribes.
        /// </summary>
        public event Action<string> Navigated = _ => { };
        public event Action<NavigationFailedArgs> NavigationFailed = _ => { };
        public event Action<NavigatingEventArgs> Navigating = _ => { };

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            Navigated(url);
        }

        public override void OnPageCommitVisible(WebView view, string url)
        {
            // Sets the WebView background once the new page's content is first drawn.
            view.SetBackgroundColor(PageBgColor);
            base.OnPageCommitVisible(view, url);
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            Log.Info($"{nameof(OnReceivedHttpError)} received {errorResponse.StatusCode} status code on url: {request.Url.RemoveQueryParams()}");
            base.OnReceivedHttpError(view, request, errorResponse);
            // HTTP errors also arrive for images and scripts; only a request whose URL equals the
            // WebView's current URL counts, so a 404 for a page's image is logged but not raised.
            if (request.Url?.ToString() == view.Url && errorResponse.StatusCode != (int)System.Net.HttpStatusCode.OK)
            {
                var url = request.Url;
                var errorCode = errorResponse.StatusCode;
                var description = $"Url {url} could not be loaded due to Status code: {errorCode}; Reason: {errorResponse.ReasonPhrase}";
                // A null request URL gives a null URL string in the args.
                var args = new NavigationFailedArgs(url?.ToString(), errorCode, description);
                NavigationFailed(args);
            }
        }

        /// <summary>
        /// Called for every request, subresources included; as with HTTP errors, only the main
        /// frame's failure is reported.
        /// </summary>
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            Log.Info($"{nameof(OnReceivedError)} received {error.ErrorCode} error code on url: {request.Url.RemoveQueryParams()}");
            base.OnReceivedError(view, request, error);
            if (!request.IsForMainFrame)
            {
                return;
            }
            var url = request.Url;
            var errorCode = error.ErrorCode;
            var description = $"Url {url} could not be loaded due to Error code: {errorCode}; Description: {error.DescriptionFormatted}";
            // The error code is cast to int so network errors and HTTP statuses share the same
            // args type.
            var args = new NavigationFailedArgs(url?.ToString(), (int)errorCode, description);
            NavigationFailed(args);
        }

        /// <summary>
        /// Older overload taking a plain URL; both overloads feed the same handler.
        /// </summary>
        [Obsolete("depcerated")]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return HandleOverrideUrl(url);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return HandleOverrideUrl(request.Url?.ToString());
        }

        private bool HandleOverrideUrl(string url)
        {
            var urlOverride = new NavigatingEventArgs(url);
            // Subscribers share this args object and may set Handled; returning true stops WebView
            // from loading the URL itself, false lets it load.
            Navigating(urlOverride);
            Log.Info($"Navigating to url: {url.RemoveQueryParams()}, is handled: {urlOverride.Handled}");
            return urlOverride.Handled;
        }
    }
}
