// Stand-in for the AppsFlyer SDK, an attribution service that is not rebuilt: the device's
// AppsFlyer id is made once per install and kept in the app's preferences; no AppsFlyer server is
// reachable from this host, so once tracking starts the conversion listener hears that conversion
// data failed and the deep-link listener gets an error result (a network error), on the main
// looper as the SDK calls back; events are sent nowhere.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Com.Appsflyer.Deeplink;

namespace Com.Appsflyer
{
    [Register("com/appsflyer/AppsFlyerConversionListener", DoNotGenerateAcw = true)]
    public interface IAppsFlyerConversionListener : IJavaObject
    {
        void OnAppOpenAttribution(IDictionary<string, string> paramMap);
        void OnAttributionFailure(string paramString);
        void OnConversionDataFail(string paramString);
        void OnConversionDataSuccess(IDictionary<string, Java.Lang.Object> paramMap);
    }

    [Register("com/appsflyer/AppsFlyerLib", DoNotGenerateAcw = true)]
    public class AppsFlyerLib : Java.Lang.Object
    {
        const string Unreachable = "no AppsFlyer server is reachable from this host";
        IAppsFlyerConversionListener conversionListener;
        IDeepLinkListener deepLinkListener;

        public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

        /// <summary>
        /// A fixed label here, where the real SDK reports its own version number.
        /// </summary>
        public string SdkVersion => "stand-in";
        public bool CollectImei { get; private set; } = true;
        public bool CollectAndroidId { get; private set; } = true;
        public string CustomerUserId { get; private set; }

        public void SetCollectIMEI(bool isCollect) => CollectImei = isCollect;
        public void SetCollectAndroidID(bool isCollect) => CollectAndroidId = isCollect;
        public void SetCustomerUserId(string id) => CustomerUserId = id;

        /// <summary>The install's AppsFlyer id: its first-use time and a random number, kept for the install.</summary>
        public string GetAppsFlyerUID(Context context)
        {
            var preferences = context.GetSharedPreferences("appsflyer-data", FileCreationMode.Private);
            var uid = preferences.GetString("uid", null);
            if (uid == null) {
                uid = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + Random.Shared.NextInt64(long.MaxValue);
                preferences.Edit().PutString("uid", uid).Apply();
            }
            return uid;
        }

        public void SubscribeForDeepLink(IDeepLinkListener listener) => deepLinkListener = listener;
        public void RegisterConversionListener(Context context, IAppsFlyerConversionListener listener) => conversionListener = listener;

        /// <summary>
        /// The dev key is ignored and nothing is tracked here; the real SDK needs the key to start
        /// and then contacts its servers.
        /// </summary>
        public void Start(Application application, string devKey)
        {
            var conversion = conversionListener;
            var deepLink = deepLinkListener;
            new Handler(Looper.MainLooper).Post(() => {
                conversion?.OnConversionDataFail(Unreachable);
                deepLink?.OnDeepLinking(new DeepLinkResult(DeepLinkResult.Error.Network));
            });
        }

        public void LogEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues) { }
    }
}

namespace Com.Appsflyer.Deeplink
{
    [Register("com/appsflyer/deeplink/DeepLinkListener", DoNotGenerateAcw = true)]
    public interface IDeepLinkListener : IJavaObject
    {
        void OnDeepLinking(DeepLinkResult result);
    }

    [Register("com/appsflyer/deeplink/DeepLinkResult", DoNotGenerateAcw = true)]
    public sealed class DeepLinkResult : Java.Lang.Object
    {
        public enum Status { Found, NotFound, Error }
        public enum Error { Timeout, Network, HttpStatusCode, Unexpected }

        readonly Error? error;

        internal DeepLinkResult(Error error) { this.error = error; }

        /// <summary>
        /// Always null in this stub, so no deep link is ever found, whereas the real SDK gives the
        /// link's values when the status is Found.
        /// </summary>
        public DeepLink DeepLink => null;
        public Status GetStatus() => error == null ? Status.NotFound : Status.Error;
        public Error? GetError() => error;
    }

    [Register("com/appsflyer/deeplink/DeepLink", DoNotGenerateAcw = true)]
    public sealed class DeepLink : Java.Lang.Object
    {
        readonly IDictionary<string, string> values = new Dictionary<string, string>();

        public string DeepLinkValue => GetStringValue("deep_link_value");
        public string CampaignId => GetStringValue("campaign_id");
        public string Campaign => GetStringValue("campaign");
        public string MatchType => GetStringValue("match_type");
        public string ClickHttpReferrer => GetStringValue("click_http_referrer");
        public string GetStringValue(string key) => values.TryGetValue(key, out var value) ? value : null;
    }
}
