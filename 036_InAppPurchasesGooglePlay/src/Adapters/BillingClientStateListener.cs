/*
 * Forwards the billing client's connection callbacks to two C# events, so other code can react to
 * setup completion and disconnection.
 */
using System;
using Android.BillingClient.Api;
using Java.Lang;
using Object = Java.Lang.Object;

namespace InAppPurchases.GooglePlay.Adapters
{
    internal class BillingClientStateListener : Object, IBillingClientStateListener
    {
        public void OnBillingServiceDisconnected()
        {
            BillingServiceDisconnected();
        }

        public void OnBillingSetupFinished(BillingResult billingResult)
        {
            BillingSetupFinished(billingResult);
        }

        /// <summary>
        /// Empty default handlers mean raising either event never hits a null delegate when nothing
        /// is subscribed.
        /// </summary>
        public event Action
            BillingServiceDisconnected = () =>
            {
            };
        public event Action<BillingResult> BillingSetupFinished = (BillingResult p) => {};
    }
}
