/*
 * Carries a purchase outcome state and its PaymentTransaction to callers, with the underlying
 * Purchase kept internal.
 */
using InAppPurchases;
using Melretix.PaymentFlow.Ips;

namespace Melretix.PaymentFlow.Models
{
    public sealed class PurchaseResult
    {
        internal PurchaseResult()
        {
        }

        public PurchaseState State { get; internal set; }
        internal Purchase Purchase { get; set; }
        public PaymentTransaction PaymentTransaction { get; internal set; }
    }
}
