/*
 * Wraps the three storage operations so that a storage exception is logged as a warning and
 * swallowed instead of interrupting a purchase or recovery flow. Each method logs success at info
 * level. Callers get no failure signal, so storage and the in-memory payment can disagree
 * afterwards.
 */
using XLog;
using System;

namespace InAppPurchases
{
    internal static class PaymentStorageExtensions
    {
        static readonly Logger Log = LogManager.Default.GetLogger("Payments");

        /// <summary>
        /// Called after a store purchase succeeds and when recovery creates a payment for an
        /// unmatched store purchase; if it fails, that payment exists only in memory.
        /// </summary>
        internal static void AddSafe<TPurchase, TExtra>(this IPaymentStorage<TPurchase, TExtra> paymentStorage, Payment<TPurchase, TExtra> payment) 
            where TPurchase : Purchase where TExtra : class, new()
        {
            try
            {
                paymentStorage.Add(payment);
                Log.Info("Payment added to local storage [ProductName = '" + payment.ProductName + "'].");
            }
            catch (Exception e)
            {
                Log.Warn("Failed to add payment to local storage. Purchase may be lost [ProductName = '" + payment.ProductName + "'].", e);
            }
        }

        /// <summary>
        /// Used by Verify for payments that stay stored (verified subscriptions and payments
        /// needing a retry) and for payments whose verification ends in any other status.
        /// </summary>
        internal static void UpdateSafe<TPurchase, TExtra>(this IPaymentStorage<TPurchase, TExtra> paymentStorage, Payment<TPurchase, TExtra> payment) 
            where TPurchase : Purchase where TExtra : class, new()
        {
            try
            {
                paymentStorage.Update(payment);
                Log.Info("Payment added or updated in local storage [ProductName = '" + payment.ProductName + "'].");
            }
            catch (Exception e)
            {
                Log.Warn("Failed to add or update payment in local storage. Purchase may falsely report to be lost on restore [ProductName = '" + payment.ProductName + "'].", e);
            }
        }

        /// <summary>
        /// Called for settled payments and for verified subscriptions the store no longer lists; if
        /// it fails, the payment stays stored and is loaded again by the next full recovery.
        /// </summary>
        internal static void RemoveSafe<TPurchase, TExtra>(this IPaymentStorage<TPurchase, TExtra> paymentStorage, Payment<TPurchase, TExtra> payment) 
            where TPurchase : Purchase where TExtra : class, new()
        {
            try
            {
                paymentStorage.Remove(payment);
                Log.Info("Payment removed from local storage [ProductName = '" + payment.ProductName + "'].");
            }
            catch (Exception e)
            {
                Log.Warn("Failed to remove payment from local storage. Purchase may falsely report to be lost on restore [ProductName = '" + payment.ProductName + "'].", e);
            }
        }
    }
}
