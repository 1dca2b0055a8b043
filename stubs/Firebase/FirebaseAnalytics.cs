// Stand-in for the Firebase Analytics binding. The parts name its namespace and call none of its
// members yet, so it holds the class alone.
using Android.Runtime;

namespace Firebase.Analytics
{
    [Register("com/google/firebase/analytics/FirebaseAnalytics", DoNotGenerateAcw = true)]
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
    }
}
