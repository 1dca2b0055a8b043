// Stand-in for the Chartboost SDK, an ad network that is not rebuilt: the shared instance keeps
// the app's id and signature and follows the activity's lifecycle; no ad network is reachable
// from this host, so a session starts with no impression to show, and Back never closes one.
using Android.App;
using Android.Runtime;

namespace Com.Chartboost.Sdk
{
    [Register("com/chartboost/sdk/Chartboost", DoNotGenerateAcw = true)]
    public class Chartboost : Java.Lang.Object
    {
        static readonly Chartboost shared = new Chartboost();

        public static Chartboost SharedChartboost() => shared;

        public string AppID { get; set; }
        public string AppSignature { get; set; }
        public bool ImpressionsUseActivities { get; set; }
        public Activity Activity { get; private set; }
        public bool SessionStarted { get; private set; }

        public void OnCreate(Activity activity, string appId, string appSignature, Java.Lang.Object chartboostDelegate)
        {
            Activity = activity;
            AppID = appId;
            AppSignature = appSignature;
        }

        public void OnStart(Activity activity) => Activity = activity;
        public void OnStop(Activity activity) { }

        public void OnDestroy(Activity activity)
        {
            if (Activity == activity)
                Activity = null;
        }

        public void StartSession() => SessionStarted = true;

        /// <summary>Shows a loaded interstitial; none is ever loaded here, so nothing is shown.</summary>
        public void ShowInterstitial() { }

        /// <summary>True if Back closed a shown impression; none is ever shown here.</summary>
        public bool OnBackPressed() => false;
    }
}
