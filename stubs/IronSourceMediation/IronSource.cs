// Stand-in for the IronSource mediation SDK's rewarded videos, an ad network that is not rebuilt:
// no ad network is reachable from this host, so once it is initialized the listener hears that no
// rewarded video is available, and showing one fails with a "no ads to show" error; as the SDK
// calls back, the listener is called on the main looper. A placement is never capped.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;

namespace Com.Ironsource.Mediationsdk
{
    public static class IronSource
    {
        public enum AD_UNIT { RewardedVideo, Interstitial, Offerwall, Banner }

        const int NoAdsToShow = 509;
        static IRewardedVideoListener listener;

        public static bool IsRewardedVideoAvailable => false;
        public static bool IsRewardedVideoPlacementCapped(string placementName) => false;

        public static void SetRewardedVideoListener(IRewardedVideoListener rewardedVideoListener) => listener = rewardedVideoListener;

        public static void Init(Activity activity, string appKey, params AD_UNIT[] adUnits)
        {
            var told = listener;
            if (told != null)
                new Handler(Looper.MainLooper).Post(() => told.OnRewardedVideoAvailabilityChanged(false));
        }

        public static void ShowRewardedVideo(string placementName)
        {
            var told = listener;
            if (told != null)
                new Handler(Looper.MainLooper).Post(() => told.OnRewardedVideoAdShowFailed(new IronSourceError(NoAdsToShow, "No ads to show")));
        }

        /// <summary>Server parameters go with an ad request; the stand-in makes none.</summary>
        public static void ClearRewardedVideoServerParameters() { }
        public static void SetRewardedVideoServerParameters(IDictionary<string, string> parameters) { }

        public static void ShouldTrackNetworkState(Context context, bool track) { }
        public static void OnResume(Activity activity) { }
        public static void OnPause(Activity activity) { }
    }
}

namespace Com.Ironsource.Mediationsdk.Sdk
{
    [Register("com/ironsource/mediationsdk/sdk/RewardedVideoListener", DoNotGenerateAcw = true)]
    public interface IRewardedVideoListener : IJavaObject
    {
        void OnRewardedVideoAdOpened();
        void OnRewardedVideoAdClosed();
        void OnRewardedVideoAvailabilityChanged(bool available);
        void OnRewardedVideoAdStarted();
        void OnRewardedVideoAdEnded();
        void OnRewardedVideoAdRewarded(Placement placement);
        void OnRewardedVideoAdShowFailed(IronSourceError error);
        void OnRewardedVideoAdClicked(Placement placement);
    }
}

namespace Com.Ironsource.Mediationsdk.Logger
{
    [Register("com/ironsource/mediationsdk/logger/IronSourceError", DoNotGenerateAcw = true)]
    public class IronSourceError : Java.Lang.Object
    {
        public IronSourceError(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public int ErrorCode { get; }
        public string ErrorMessage { get; }
    }
}

namespace Com.Ironsource.Mediationsdk.Model
{
    [Register("com/ironsource/mediationsdk/model/Placement", DoNotGenerateAcw = true)]
    public class Placement : Java.Lang.Object
    {
    }
}

namespace Com.Ironsource.Mediationsdk.Config
{
    /// <summary>The plugin that the SDK reports itself through (its type and version).</summary>
    [Register("com/ironsource/mediationsdk/config/ConfigFile", DoNotGenerateAcw = true)]
    public class ConfigFile : Java.Lang.Object
    {
        static readonly ConfigFile file = new ConfigFile();

        public static ConfigFile GetConfigFile() => file;

        public string PluginType { get; private set; }
        public string PluginVersion { get; private set; }
        public string PluginFrameworkVersion { get; private set; }

        public void SetPluginData(string pluginType, string pluginVersion, string pluginFrameworkVersion)
        {
            PluginType = pluginType;
            PluginVersion = pluginVersion;
            PluginFrameworkVersion = pluginFrameworkVersion;
        }
    }
}

namespace Com.Ironsource.Mediationsdk.Integration
{
    /// <summary>Checks the app's ad-network adapters: the stand-in has none to check.</summary>
    public static class IntegrationHelper
    {
        public static void ValidateIntegration(Android.App.Activity activity) { }
    }
}

namespace Com.Ironsource.Mediationsdk.Utils
{
    public static class IronSourceUtils
    {
        public const string SDKVersion = "stand-in";
    }
}
