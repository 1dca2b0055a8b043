/*
 * Turns one subscription pricing phase into a short log text made of billing period, formatted
 * price and recurrence mode.
 */
using Android.BillingClient.Api;

namespace InAppPurchases.GooglePlay.Extension
{
    public static class PricingPhaseExtension
    {
        /// <summary>
        /// Any recurrence mode not matched by the first three arms falls into the discard arm. That
        /// arm gives the same finite-recurring text with the cycle count that FiniteRecurring
        /// gives.
        /// </summary>
        public static string ToShortDescription(this ProductDetails.PricingPhase pricingPhase) => pricingPhase.RecurrenceMode switch
            {
                ProductDetails.RecurrenceMode.FiniteRecurring => $"{pricingPhase.BillingPeriod} {pricingPhase.FormattedPrice} FiniteRecurring for {pricingPhase.BillingCycleCount} cycles",
                ProductDetails.RecurrenceMode.InfiniteRecurring => $"{pricingPhase.BillingPeriod} {pricingPhase.FormattedPrice} InfiniteRecurring",
                ProductDetails.RecurrenceMode.NonRecurring => $"{pricingPhase.BillingPeriod} {pricingPhase.FormattedPrice} NonRecurring",
                _ => $"{pricingPhase.BillingPeriod} {pricingPhase.FormattedPrice} FiniteRecurring for {pricingPhase.BillingCycleCount} cycles",
            };
    }
}
