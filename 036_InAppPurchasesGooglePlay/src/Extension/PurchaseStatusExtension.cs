/*
 * Maps the billing library's purchase state onto this library's status enum: Pending and Purchased
 * map directly, and every other state becomes Failed.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.Extension
{
    internal static class PurchaseStatusExtension
    {
        public static PurchaseStatus ToPurchaseStatus(this PurchaseState state)
        {
            return state switch
            {
                PurchaseState.Pending => PurchaseStatus.Pending,
                PurchaseState.Purchased => PurchaseStatus.Purchased,
                _ => PurchaseStatus.Failed
            };
        }
    }
}
