namespace Melretix.PaymentFlow
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Melretix.PaymentFlow.Models;
    using InAppPurchases;

    /// <summary>
    /// An abstraction for dealing payments.
    /// </summary>
    /// <typeparam name="TPurchase">The type of a purchase specific to relevant payment system.</typeparam>
    public interface IPurchaseServiceFacade<TPurchase> where TPurchase : InAppPurchases.Purchase
    {
        /// <summary>
        /// Returns recoverable purchases if any.
        /// </summary>
        Task<List<TPurchase>> GetRecoverablePurchases();

        /// <summary>
        /// Fulfills the specified purchase.
        /// </summary>
        Task<bool> FulfillPurchase(TPurchase purchase);

        /// <summary>
        /// Ensures that the service is initialized.
        /// </summary>
        Task<bool> EnsureInitialized();

        /// <summary>
        /// Purchases a product.
        /// </summary>
        Task<TPurchase> PurchaseProduct(PaymentRequestInfo paymentRequestInfo);
    }
}
