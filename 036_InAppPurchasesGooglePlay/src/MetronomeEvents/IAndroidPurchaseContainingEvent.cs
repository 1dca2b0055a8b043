/*
 * Purchase-related string fields an event can carry; sku serves only the obsolete SkuDetails path,
 * while product_id serves the product-based one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.BillingClient.Api;
using Melretix.Metronome.Abstractions;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    internal interface IAndroidPurchaseContainingEvent
    {
        string purchase_original_json { get; set; }

        [Obsolete("Used for fallback billing client v4.0.0 purchase only.")]
        string sku { get; set; }
        string product_id { get; set; }
        string purchase_state { get; set; }
        string purchase_token { get; set; }
        string obfuscated_account_id { get; set; }
    }
}
