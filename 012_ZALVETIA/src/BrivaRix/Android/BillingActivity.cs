using InAppPurchases.Android.Common;

namespace BrivaRix.Android
{
    /// <summary>The activity that the billing service launches its flows from: the app's main activity.</summary>
    public class BillingActivity : IActivity
    {
        public BillingActivity(global::Android.App.Activity activity)
        {
            Activity = activity;
        }

        public global::Android.App.Activity Activity { get; }
    }
}
