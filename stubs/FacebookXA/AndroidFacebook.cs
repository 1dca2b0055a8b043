// Stand-in for Facebook.XA, the library over Facebook's Android SDK, a sign-in and social service
// that is not rebuilt: the SDK is initialized with the app's id; no Facebook server reaches this
// host. The activity's lifecycle, as the library hears it, is the app's to tell.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Facebook.Common;
using Facebook.Common.Exceptions;
using Facebook.Common.Model;
using Facebook.XA.Enumerations;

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

    /// <summary>
    /// The SDK's login on the activity: no Facebook server reaches this host, so a login is refused
    /// and no user is ever signed in; a logout has nothing to end.
    /// </summary>
    public class AndroidFacebook : IFacebookPlatform
    {
        private readonly AndroidFacebookSettings _settings;

        public AndroidFacebook(Activity activity, IActivityLifecycle lifecycle, AndroidFacebookSettings settings, IFacebookApi api, IAppEvents appEvents)
        {
            _settings = settings;
        }

        public Task<FacebookUser> Login(string[] permissions, bool ignoreCachedToken)
        {
            return Task.FromException<FacebookUser>(new FacebookUnauthorizedCallException($"Facebook's login for app {_settings.AppId} is not reachable"));
        }

        public Task<FacebookUser> GetMe(string[] userFields)
        {
            return Task.FromException<FacebookUser>(new FacebookUnauthorizedCallException("Not logged in"));
        }

        public Task Logout() => Task.CompletedTask;

        /// <summary>The app's id that the SDK was initialized with; null before.</summary>
        public static string ApplicationId { get; private set; }

        public static void Initialize(Context applicationContext, string applicationId)
        {
            ApplicationId = applicationId;
        }
    }
}

namespace Facebook.XA
{
    /// <summary>Facebook's Graph API as the SDK calls it.</summary>
    public interface IFacebookApi
    {
    }

    /// <summary>Facebook's app events as the SDK logs them.</summary>
    public interface IAppEvents
    {
    }

    public class AndroidFacebookApi : IFacebookApi
    {
    }

    /// <summary>App events are kept on the device: none is sent.</summary>
    public class AndroidAppEvents : IAppEvents
    {
    }

    /// <summary>The SDK's settings on Android: the app's, the dialogs' modes and the login's behaviour.</summary>
    public class AndroidFacebookSettings
    {
        public AndroidFacebookSettings(string appId, string appNamespace, string apiVersion, TimeSpan timeout, int friendsLimit,
            DataProcessingOptions dataProcessingOptions, string clientToken, bool enforceSessionChecking,
            ShareDialogMode shareDialogMode, ShareDialogMode inviteDialogMode, AndroidLoginBehavior loginBehavior, bool autoLogAppEvents)
        {
            AppId = appId;
            DataProcessingOptions = dataProcessingOptions;
            LoginBehavior = loginBehavior;
        }

        public string AppId { get; }
        public DataProcessingOptions DataProcessingOptions { get; }
        public AndroidLoginBehavior LoginBehavior { get; }
    }
}

namespace Facebook.XA.Enumerations
{
    public enum ShareDialogMode
    {
        Automatic,
        Native,
        Web
    }

    public enum AndroidLoginBehavior
    {
        NativeWithFallback,
        Native,
        Web
    }
}
