/*
 * Receives purchase updates from the billing client, wraps them in a BillingClientResult,
 * publishes a Metronome event, then raises PurchaseUpdated for every attached handler.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;
using Java.Lang;
using Object = Java.Lang.Object;
using Melretix.Metronome.Abstractions;
using InAppPurchases.GooglePlay.MetronomeEvents;

namespace InAppPurchases.GooglePlay.Adapters
{
    using Purchase = global::Android.BillingClient.Api.Purchase;

    internal class PurchaseUpdatedListener : Object, IPurchasesUpdatedListener
    {
        public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchaseList)
        {
            // Wrapping turns a null purchase list into an empty one, so handlers can count it
            // directly.
            BillingClientResult result = new BillingClientResult(billingResult, purchaseList);
            MetronomeManager.Publish(new BillingServicePurchasesUpdateReceived(result));
            PurchaseUpdated(result);
        }

        /// <summary>
        /// The empty default handler keeps the raise above valid with no subscribers.
        /// </summary>
        public event Action<BillingClientResult> PurchaseUpdated = (BillingClientResult p) => {};
    }
}
