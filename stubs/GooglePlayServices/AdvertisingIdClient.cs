// Stand-in for Google Play services' advertising id client and its errors. The stand-in device
// has one advertising id for the life of the process, and ad tracking is not limited.
using System;
using Android.Content;
using Android.Runtime;

namespace Google.Ads.Identifier
{
    [Register("com/google/android/gms/ads/identifier/AdvertisingIdClient", DoNotGenerateAcw = true)]
    public class AdvertisingIdClient : Java.Lang.Object
    {
        static readonly string deviceAdvertisingId = Guid.NewGuid().ToString();

        /// <summary>
        /// The context is ignored and nothing is thrown here, unlike Google Play services, whose
        /// call can throw GooglePlayServicesNotAvailableException,
        /// GooglePlayServicesRepairableException or IOException.
        /// </summary>
        public static Info GetAdvertisingIdInfo(Context context) => new Info(deviceAdvertisingId, false);

        [Register("com/google/android/gms/ads/identifier/AdvertisingIdClient$Info", DoNotGenerateAcw = true)]
        public sealed class Info : Java.Lang.Object
        {
            public Info(string advertisingId, bool limitAdTrackingEnabled)
            {
                Id = advertisingId;
                IsLimitAdTrackingEnabled = limitAdTrackingEnabled;
            }

            public string Id { get; }
            public bool IsLimitAdTrackingEnabled { get; }
        }
    }
}

namespace Android.Gms.Common
{
    [Register("com/google/android/gms/common/GooglePlayServicesRepairableException", DoNotGenerateAcw = true)]
    public class GooglePlayServicesRepairableException : Java.Lang.Exception
    {
        public GooglePlayServicesRepairableException(int connectionStatusCode, string msg) : base(msg) { ConnectionStatusCode = connectionStatusCode; }
        public int ConnectionStatusCode { get; }
    }

    [Register("com/google/android/gms/common/GooglePlayServicesNotAvailableException", DoNotGenerateAcw = true)]
    public class GooglePlayServicesNotAvailableException : Java.Lang.Exception
    {
        public GooglePlayServicesNotAvailableException(int errorCode) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }
}
