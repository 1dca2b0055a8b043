/*
 * Android platform services for the browser: dialogs are created on the stored context with the
 * given URL, clearing cookies returns an already completed task, and the URL length limit is a
 * fixed 8000.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Browser.Ng.Dialogs;

namespace Browser.Ng.Android
{
    public class AndroidBrowserPlatformService : IBrowserPlatformServices
    {
        private readonly Context _context;

        public AndroidBrowserPlatformService(Context context)
        {
            _context = context;
        }

        public IBrowserDialog CreateBrowserDialog(
            string dialogUrl,
            TimeSpan httpTimeout,
            DialogMessages messages
        )
        {
            return new AndroidBrowserDialog(_context, dialogUrl);
        }

        public Task ClearCookies(string hostName)
        {
            return Task.CompletedTask;
        }

        public int BrowserUrlLengthLimit => 8000;
    }
}
