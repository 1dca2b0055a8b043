// Stand-in for Facebook.XA, the library over Facebook's Android SDK, a sign-in and social service
// that is not rebuilt: the SDK is initialized with the app's id; no Facebook server reaches this
// host. The activity's lifecycle, as the library hears it, is the app's to tell.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Facebook.XA
{
    /// <summary>The activity's lifecycle as the library follows it (its login and share results come back through Resulted).</summary>
    public interface IActivityLifecycle
    {
        Activity Activity { get; }

        event Action<Bundle> Created;
        event Action Stopped;
        event Action Resumed;
        event Action Paused;
        event Action Destroyed;
        event Action<int, Result, Intent> Resulted;
        event Action<Bundle> StateSaved;
    }

    public class AndroidFacebook
    {
        /// <summary>The app's id that the SDK was initialized with; null before.</summary>
        public static string ApplicationId { get; private set; }

        public static void Initialize(Context applicationContext, string applicationId)
        {
            ApplicationId = applicationId;
        }
    }
}
