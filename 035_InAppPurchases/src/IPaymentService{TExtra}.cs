/*
 * Payment service that buys products with extra data and reports outcomes through events, each
 * carrying the affected payment.
 */
using System;
using System.Threading.Tasks;

namespace InAppPurchases
{
    public interface IPaymentService<TExtra> : IPaymentService
        where TExtra : class, new()
    {
        /// <summary>
        /// Purchase and recovery outcomes have separate events, so a handler for Purchased sees no
        /// recovered payments unless it also handles PurchaseRecovered.
        /// </summary>
        event Action<IPayment<TExtra>> Purchased;
        event Action<IPayment<TExtra>> PurchaseFailed;
        event Action<IPayment<TExtra>> PurchaseRecoveryStarted;
        event Action<IPayment<TExtra>> PurchaseRecovered;
        event Action<IPayment<TExtra>> PurchaseRecoverFailed;

        /// <summary>
        /// Triggered when purchase request has performed
        /// </summary>
        event Action<string> PurchaseRequested;

        Task<IPayment<TExtra>> Buy(string productName, TExtra extra);
        /// <summary>
        /// Returns an enum rather than a bool, which keeps an uninitialized store and a failed
        /// check apart from a product that is simply not available.
        /// </summary>
        Task<ProductAvailabilityResult> IsAvailable(string productName);
    }
}
