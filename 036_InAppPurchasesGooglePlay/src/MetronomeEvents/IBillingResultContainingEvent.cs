/*
 * Fields for recording a billing result on an event: its debug message and response code, both
 * held as strings.
 */
using System.Diagnostics.CodeAnalysis;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Extension;

namespace InAppPurchases.GooglePlay.MetronomeEvents
{
    internal interface IBillingResultContainingEvent
    {
        string billing_result_debug_message { get; set; }
        string billing_response_code { get; set; }
    }
}
