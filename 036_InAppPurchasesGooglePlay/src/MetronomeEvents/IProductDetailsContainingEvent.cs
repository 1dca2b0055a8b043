/*
 * Product identity fields an event can carry, namely the product id and product type as strings.
 */
using System.Diagnostics.CodeAnalysis;
using Android.BillingClient.Api;
using Java.Util;
using Melretix.Metronome.Abstractions;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    internal interface IProductDetailsContainingEvent
    {
        string product_id { get; set; }
        string product_type { get; set; }
    }
}
