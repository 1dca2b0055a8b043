/*
 * Gets the user agent of the system WebView by creating a temporary WebView and reading its
 * settings. The cache and platform are passed to the base provider.
 */
using Android.Content;
using Android.Webkit;
using Evtero.Platform;
using Slots.Common.Utils.Http;
using System.Threading.Tasks;

namespace ZALVETIA.Android.Common
{
    public class AndroidUserAgentProvider : UserAgentProvider
    {
        private readonly Context _context;

        public AndroidUserAgentProvider(Context context, IPlatform platform, IUserAgentCache userAgentCache)
            : base(platform, userAgentCache)
        {
            _context = context;
        }

        protected override Task<string> GetUserAgentInternalAsync()
        {
            // The string is read synchronously and the WebView is disposed before the completed
            // task is returned. Android expects WebView work on the UI thread.
            using (var webView = new WebView(_context))
            {
                return Task.FromResult(webView.Settings.UserAgentString);
            }
        }
    }
}
