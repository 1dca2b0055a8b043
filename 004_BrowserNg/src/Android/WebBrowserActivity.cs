using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Browser.Ng.Android.WebClient;
using XLog;

namespace Browser.Ng.Android
{
    /// <summary>
    /// Hosts the browser dialog's web view: a full-screen frame holding the browser layout, whose
    /// first child is the web view and whose second is the close button. It reports itself to
    /// ActivityFactory once created, and hands file-chooser results back to the chrome client.
    /// </summary>
    [Activity(Theme = "@android:style/Theme.Translucent.NoTitleBar")]
    public class WebBrowserActivity : Activity
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(WebBrowserActivity));

        internal WebView WebView { get; private set; }
        internal CustomWebViewClient WebViewClient { get; private set; }
        internal FrameLayout Content { get; private set; }
        internal FrameLayout BrowserLayout { get; private set; }
        internal View CloseButton { get; private set; }
        private CustomWebChromeClient _webChromeClient;

        /// <summary>
        /// Raised once the activity is destroyed, whoever finished it.
        /// </summary>
        internal event Action Destroyed = () => { };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Log.Info("Creating browser activity");

            var content = Content = new FrameLayout(this);
            BrowserLayout = new FrameLayout(this) { Id = Resource.Id.browserLayout };
            WebView = new WebView(this);
            WebViewClient = new CustomWebViewClient();
            _webChromeClient = new CustomWebChromeClient(this);
            WebView.SetWebViewClient(WebViewClient);
            WebView.SetWebChromeClient(_webChromeClient);
            CloseButton = new View(this) { Visibility = ViewStates.Gone };

            BrowserLayout.AddView(WebView, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            BrowserLayout.AddView(CloseButton, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
            content.AddView(BrowserLayout, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            SetContentView(content);

            ActivityFactory.CompleteCreation(this);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == CustomWebChromeClient.FileUploadResult)
            {
                _webChromeClient.SetUploadResult(resultCode == Result.Ok ? data?.Data : null);
            }
        }

        protected override void OnDestroy()
        {
            WebView?.StopLoading();
            base.OnDestroy();
            Destroyed();
        }
    }
}
