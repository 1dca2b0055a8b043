using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common;
using Java.IO;
using UserService.Authentication;
using Google.Ads.Identifier;

namespace UserService.Android
{
    public class AdvertisingIdProvider : IAdvertisingIdProvider
    {
        private readonly Activity _activity;

        public AdvertisingIdProvider(Activity activity)
        {
            _activity = activity;
        }

       public Task<string> GetAdvertisingIdAsync()
        {
            // Getting the advertising ID blocks while it binds to Google Play Services, and
            // Android does not allow that on the main thread, so it runs on the thread pool. The
            // exceptions below reach the caller when the task is awaited.
            return Task.Run(() => GetAdvertisingIdInternal());
        }
        
        // This replicates the functionality discussed in https://developer.android.com/training/articles/ad-id#using-adid.
        private string GetAdvertisingIdInternal()
        {
            try
            {
                // Retrieve the Advertising ID using the Android SDK
                var info = AdvertisingIdClient.GetAdvertisingIdInfo(_activity.ApplicationContext);
                // A null info gives a null ID instead of an exception.
                return info?.Id;
            }
           catch (GooglePlayServicesRepairableException ex)
            {
                // Handle recoverable issues with Google Play Services
                throw new InvalidOperationException("There was a recoverable error connecting to Google Play Services", ex);
            }
            catch (GooglePlayServicesNotAvailableException ex)
            {
                // Handle the case where Google Play services is not installed
                throw new InvalidOperationException("Google Play is not installed on this device", ex);
            }
            catch (Java.IO.IOException ex)
            {
                // Handle unknown IO errors
                throw new System.IO.IOException("Connection to Google Play Services failed", ex);
            }
        }
    }
}
