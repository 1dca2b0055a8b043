namespace InAppPurchases.Android.Common
{
    /// <summary>
    /// Hands the billing service the activity that billing flows are launched from.
    /// </summary>
    public interface IActivity
    {
        global::Android.App.Activity Activity { get; }
    }
}
