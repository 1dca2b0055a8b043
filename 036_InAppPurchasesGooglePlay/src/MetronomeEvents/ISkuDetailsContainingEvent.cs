/*
 * Obsolete counterpart of the product-details fields, holding the raw SkuDetails JSON, sku,
 * subscription period and sku type as strings for the fallback path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.BillingClient.Api;
using Melretix.Metronome.Abstractions;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    [Obsolete("Used for fallback billing client v4.0.0 purchase only.")]
    internal interface ISkuDetailsContainingEvent
    {
        string sku_details_original_json { get; set; }
        string sku { get; set; }

        string subscription_period { get; set; }

        string sku_type { get; set; }
    }
}
