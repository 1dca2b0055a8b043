// Stand-in for the Perion Lightbox SDK, an ad-exchange service that is not rebuilt: it is
// initialized with the app's key and sends nothing, as no ad exchange is reachable from this host.
using Android.Content;
using Android.Runtime;

namespace Com.Perion.Lightbox
{
    [Register("com/perion/lightbox/LightboxOpenSDK", DoNotGenerateAcw = true)]
    public class LightboxOpenSDK : Java.Lang.Object
    {
        public static LightboxOpenSDK Instance { get; } = new LightboxOpenSDK();

        public string AppKey { get; private set; }

        public void Initialize(Context context, string appKey) => AppKey = appKey;
    }
}
