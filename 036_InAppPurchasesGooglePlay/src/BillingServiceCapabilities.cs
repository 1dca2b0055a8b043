/*
 * Flag set of billing features that combine bitwise; for example, InApps | Subscriptions gives 3.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Extension;

namespace InAppPurchases.GooglePlay
{
    [Flags]
    public enum BillingServiceCapabilities
    {
        None = 0,
        InApps = 1 << 0,
        Subscriptions = 1 << 1,
        ProductDetails = 1 << 2,
    }
}
