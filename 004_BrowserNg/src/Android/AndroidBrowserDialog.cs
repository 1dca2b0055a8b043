/*
 * Keeps the dialog's settings in fields and pushes them into the activity whenever it exists. Each
 * setter stores its value and, once the activity is running, posts the matching Apply method to
 * the activity's UI thread. Before Show the values wait in the fields, and Show applies them all
 * in one UI-thread pass after wiring the events. A finished navigation clears delay mode, which is
 * how a delayed browser becomes visible.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Browser.Ng.Dialogs;
using Browser.Ng.Models;
using XLog;

namespace Browser.Ng.Android
{
    /// <summary>
    /// A browser dialog shown in its own WebBrowserActivity: Show starts the activity and loads the
    /// dialog's URL; the web view's page events come out as the control's navigation events, and
    /// Close finishes the activity, unless a Closing handler takes the close over.
    /// </summary>
    public class AndroidBrowserDialog : IBrowserDialog, IBrowserControl
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidBrowserDialog));

        private readonly Context _context;
        private readonly string _url;
        private WebBrowserActivity _activity;
        private Rectangle _bounds;
        private bool _delayMode;
        private bool _closeButtonVisible;
        private float _dim;

        public AndroidBrowserDialog(Context context, string url)
        {
            _context = context;
            _url = url;
            // Starts at the full screen size in pixels, as read from the display metrics at
            // construction.
            _bounds = new Rectangle(0, 0, MaxSize.Width, MaxSize.Height);
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even with no
        /// subscribers.
        /// </summary>
        public event Action<ClosingEventArgs> Closing = _ => { };
        public event Action Closed = () => { };
        public event Action<NavigatingEventArgs> UrlNavigating = _ => { };
        public event Action<string> UrlNavigated = _ => { };
        public event Action<NavigationFailedArgs> UrlNavigationFailed = _ => { };

        public IBrowserControl Control => this;

        public Size MaxSize
        {
            get
            {
                var metrics = _context.Resources.DisplayMetrics;
                return new Size(metrics.WidthPixels, metrics.HeightPixels);
            }
        }

        /// <summary>
        /// The stand-alone activity covers the whole screen, so no system panels take room from it.
        /// </summary>
        public Size MaxSizeWithoutSystemPanels => MaxSize;

        public Rectangle Bounds
        {
            get => _bounds;
            set
            {
                _bounds = value;
                // Before Show the activity is null, and Show applies the stored value itself.
                _activity?.RunOnUiThread(ApplyBounds);
            }
        }

        /// <summary>
        /// How far the screen behind the browser is darkened, from 0 to 1.
        /// </summary>
        public float Dim
        {
            get => _dim;
            set
            {
                _dim = value;
                _activity?.RunOnUiThread(ApplyDim);
            }
        }

        /// <summary>
        /// The web view's colour, such as "#202020", until its first page is drawn.
        /// </summary>
        public string ActivationBackgroundColor { get; set; }

        /// <summary>
        /// Falls back to the constructor's URL until the activity exists, or while its web view
        /// reports none.
        /// </summary>
        public string Url => _activity?.WebView.Url ?? _url;

        public async void Show()
        {
            Log.Info("Showing browser dialog");
            _activity = await ActivityFactory.Create<WebBrowserActivity>(_context);
            _activity.RunOnUiThread(() =>
            {
                _activity.WebViewClient.Navigating += args => UrlNavigating(args);
                _activity.WebViewClient.Navigated += OnNavigated;
                _activity.WebViewClient.NavigationFailed += args => UrlNavigationFailed(args);
                _activity.CloseButton.Click += (_, _) => Close();
                // Closed follows the activity's destruction rather than Close, so it fires however
                // the activity ends.
                _activity.Destroyed += () => Closed();
                // The settings stored before the activity existed are applied here, before the
                // first page loads.
                ApplyBounds();
                ApplyVisibility();
                ApplyDim();
                if (!string.IsNullOrEmpty(ActivationBackgroundColor))
                {
                    _activity.WebView.SetBackgroundColor(Color.ParseColor(ActivationBackgroundColor));
                }
                // API level 30 (R) and later use the variant that also receives the dialog;
                // earlier levels use the one that takes only the activity.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    AndroidBug5497Api30Workaround.AssistActivity(_activity, this);
                }
                else
                {
                    AndroidBug5497Workaround.AssistActivity(_activity);
                }
                // The URL loads last, after the handlers are attached, so the first page's events
                // reach subscribers.
                _activity.WebView.LoadUrl(_url);
            });
        }

        /// <summary>
        /// In delay mode the browser stays hidden until its first page has loaded.
        /// </summary>
        public void SetDelayMode()
        {
            _delayMode = true;
            _activity?.RunOnUiThread(ApplyVisibility);
        }

        public void Close()
        {
            var args = new ClosingEventArgs();
            Closing(args);
            // A subscriber that sets Handled keeps the activity open, and then Closed is not
            // raised either.
            if (args.Handled)
            {
                Log.Info("Closing the browser dialog was handled by a subscriber");
                return;
            }
            _activity?.RunOnUiThread(_activity.Finish);
        }

        public void ShowCloseButton()
        {
            _closeButtonVisible = true;
            _activity?.RunOnUiThread(ApplyVisibility);
        }

        public void HideCloseButton()
        {
            _closeButtonVisible = false;
            _activity?.RunOnUiThread(ApplyVisibility);
        }

        public void Reload() => _activity?.RunOnUiThread(_activity.WebView.Reload);

        public void NavigateTo(string url) => _activity?.RunOnUiThread(() => _activity.WebView.LoadUrl(url));

        public Task ClearCookies(string hostName)
        {
            var cookies = CookieManager.Instance;
            foreach (var scheme in new[] { "http://", "https://" })
            {
                var header = cookies.GetCookie(scheme + hostName);
                // The host's cookie header is split on ';' into name=value pairs, e.g. "a=1; b=2"
                // into "a=1" and " b=2".
                foreach (var cookie in header.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each cookie is overwritten with an empty value and Max-Age=0, which expires
                    // it, e.g. " b=2" becomes "b=; Max-Age=0".
                    cookies.SetCookie(scheme + hostName, cookie.Split('=')[0].Trim() + "=; Max-Age=0");
                }
            }
            return Task.CompletedTask;
        }

        private void OnNavigated(string url)
        {
            // Any finished navigation ends delay mode and so reveals a browser hidden by
            // SetDelayMode.
            _delayMode = false;
            ApplyVisibility();
            UrlNavigated(url);
        }

        private void ApplyBounds()
        {
            if (_activity?.BrowserLayout.LayoutParameters is FrameLayout.LayoutParams layoutParams)
            {
                // Bounds are truncated to whole pixels, e.g. a left of 10.7 becomes a 10 pixel
                // margin.
                layoutParams.LeftMargin = (int)_bounds.Left;
                layoutParams.TopMargin = (int)_bounds.Top;
                layoutParams.Width = (int)_bounds.Width;
                layoutParams.Height = (int)_bounds.Height;
                _activity.BrowserLayout.RequestLayout();
            }
        }

        private void ApplyDim()
        {
            // Dim is clamped to 0..1 and scaled to the alpha of black, e.g. 0.5 gives alpha 127
            // and 1.5 gives 255.
            _activity?.Content.SetBackgroundColor(Color.Argb((int)(Math.Clamp(_dim, 0f, 1f) * 255), 0, 0, 0));
        }

        private void ApplyVisibility()
        {
            if (_activity == null)
            {
                return;
            }
            // Invisible, not Gone, keeps the browser's space in the layout while delay mode hides
            // it; the close button uses Gone instead.
            _activity.BrowserLayout.Visibility = _delayMode ? ViewStates.Invisible : ViewStates.Visible;
            _activity.CloseButton.Visibility = _closeButtonVisible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
