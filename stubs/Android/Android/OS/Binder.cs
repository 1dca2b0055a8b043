// Stand-in for Android.OS.IBinder and Binder: with no other process to call, a binder is only a
// token that is compared by identity (a window's token).
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/IBinder", DoNotGenerateAcw = true)]
    public interface IBinder : IJavaObject
    {
    }

    [Register("android/os/Binder", DoNotGenerateAcw = true)]
    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
