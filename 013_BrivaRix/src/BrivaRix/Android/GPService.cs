/*
 * A process-wide lazy singleton holding the Google Play advertising id and the limit-ad-tracking
 * flag. Initialize stores the application context, clears the id and starts a background task to
 * fetch the info. AdvertisingId therefore reads null until that task finishes, and an empty string
 * if the lookup threw.
 */
using Android.Content;
using Google.Ads.Identifier;
using System;
using System.Threading.Tasks;
using Slots.Common.Helpers;

namespace BrivaRix.Android
{
    public class GPService
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first reads of Instance create only
        /// one GPService.
        /// </summary>
        private static Lazy<GPService> _instance = new Lazy<GPService>(() => new GPService());

        public static GPService Instance { get { return _instance.Value; } }

        private GPService() { }

        private string _advertisingId;
        private bool _isLimitAdTrackingEnabled;
        private Context _context;

        public void Initialize(Context ctx)
        {
            _context = ctx.ApplicationContext;
            _advertisingId = null;

            if (_context == null)
            {
                return;
            }

            // Fire-and-forget: Initialize returns before the id is known. Exceptions are caught
            // inside the task, and TrackError is attached to it.
            System.Threading.Tasks.Task.Run(() =>
            {
                var updateContext = _context;
                try
                {
                    UpdateAdvertisingId(updateContext);
                }
                catch (Exception) { }
            }).TrackError();
        }

        public string AdvertisingId
        {
            get
            {
                return _advertisingId;
            }
        }

        public bool IsLimitAdTrackingEnabled()
        {
            return _isLimitAdTrackingEnabled;
        }

        private void UpdateAdvertisingId(Context context)
        {
            try
            {
                var info = AdvertisingIdClient.GetAdvertisingIdInfo(_context);

                _advertisingId = info.Id; _isLimitAdTrackingEnabled = info.IsLimitAdTrackingEnabled;
            }
            catch (Exception)
            {
                // Only the id is reset on failure. The limit flag keeps whatever value it had
                // before.
                _advertisingId = "";
            }
        }
    }
}
