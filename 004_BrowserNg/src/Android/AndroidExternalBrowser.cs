using Android.Content;
using Android.Net;
using Android.Widget;
using Browser.Ng.Dialogs;
using XLog;

namespace Browser.Ng.Android
{
    public class AndroidExternalBrowser : IExternalBrowser
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidExternalBrowser));
        private readonly Context _context;
        private readonly string _noBrowserMessage;

        public AndroidExternalBrowser(Context context, string noBrowserMessage = "No browser found on your device. Please install a browser and try again")
        {
            _context = context;
            _noBrowserMessage = noBrowserMessage;
        }

        public void OpenUri(string uri)
        {
            Log.Info("Opening url in external browser, url: " + uri);
            var targetUri = Uri.Parse(uri);
            if (string.IsNullOrEmpty(targetUri.Scheme))
            {
                targetUri = Uri.Parse("http://"+ uri);
            }
            try
            {
                // NewTask is needed when the context is not an activity, since Android refuses to
                // start an activity from such a context without it.
                _context.StartActivity(new Intent(Intent.ActionView, targetUri).AddFlags(ActivityFlags.NewTask));
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(_context, _noBrowserMessage, ToastLength.Long).Show();
            }
        }
    }
}
