// Stand-in for Android.Content.Res.AssetManager: the app's assets (assets/ in base.apk) as the
// native code is handed them; nothing in the managed code reads through it.
using Android.Runtime;

namespace Android.Content.Res
{
    [Register("android/content/res/AssetManager", DoNotGenerateAcw = true)]
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Device = new AssetManager();
    }
}
