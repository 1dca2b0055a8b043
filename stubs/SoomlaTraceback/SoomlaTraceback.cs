// Stand-in for the Soomla Traceback SDK, an ad-analytics service that is not rebuilt: it watches
// the ads that the ad networks show and tells its listener when one is displayed or closed. No ad
// network shows ads on this host (see stubs/IronSourceMediation), so the listener is kept but never
// told; the SDK sends nothing.
using Android.App;
using Android.Runtime;
using Com.Soomla.Traceback.Advertising;

namespace Com.Soomla.Traceback
{
    [Register("com/soomla/traceback/SoomlaTraceback", DoNotGenerateAcw = true)]
    public class SoomlaTraceback : Java.Lang.Object
    {
        public static SoomlaTraceback Instance { get; } = new SoomlaTraceback();

        public string AppKey { get; private set; }
        public SoomlaConfig Config { get; private set; }
        public IAdListener AdListener { get; private set; }

        public void Initialize(Activity activity, string appKey, SoomlaConfig config)
        {
            AppKey = appKey;
            Config = config;
        }

        public void SetAdListener(IAdListener listener) => AdListener = listener;
    }

    [Register("com/soomla/traceback/SoomlaConfig", DoNotGenerateAcw = true)]
    public class SoomlaConfig : Java.Lang.Object
    {
        public bool CollectAdvertisingId { get; private set; } = true;
        public string UserId { get; private set; }

        [Register("com/soomla/traceback/SoomlaConfig$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly SoomlaConfig config = new SoomlaConfig();

            public Builder SetCollectAdvertisingId(bool collect) { config.CollectAdvertisingId = collect; return this; }
            public Builder SetUserId(string userId) { config.UserId = userId; return this; }
            public SoomlaConfig Build() => config;
        }
    }

    /// <summary>The kind of an ad that a network showed.</summary>
    [Register("com/soomla/traceback/AdType", DoNotGenerateAcw = true)]
    public sealed class AdType : Java.Lang.Object
    {
        AdType() { }
    }
}

namespace Com.Soomla.Traceback.Advertising
{
    [Register("com/soomla/traceback/advertising/AdListener", DoNotGenerateAcw = true)]
    public interface IAdListener : IJavaObject
    {
        void AdDisplayed(string adNetwork, Com.Soomla.Traceback.AdType adType);
        void AdClosed(string adNetwork, Com.Soomla.Traceback.AdType adType);
    }
}
