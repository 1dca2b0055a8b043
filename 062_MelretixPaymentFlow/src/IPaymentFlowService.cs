#nullable disable

namespace Melretix.PaymentFlow
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using InAppPurchases;
    using Melretix.Payments.Models.Transactions;
    using Melretix.PaymentFlow.Models;

    /// <summary>
    /// Entry point for purchasing, recovering and acknowledging in-app purchases.
    /// </summary>
    public interface IPaymentFlowService
    {
        /// <summary>
        /// Use this method to purchase a Product. The task will be resolved only after payment completion to Backend (Melretix).<para/>
        /// The method encapsulates the following logic:<para/>
        /// 1. Initialize any resource required for purchasing (typically AndroidBilling)<para/>
        /// 2. Request a transaction from Melretix.Payments (Creates a 'transactionTicket')<para/>
        /// 3. Notify Backend (Melretix) about entitlement successfully fulfilled<para/>
        /// 4. Update Melretix.Payments about transaction status (applies for PayPal only at the moment)<para/>
        /// 5. Consume purchase token from AndroidBilling client API
        /// </summary>
        /// <param name="productInfo">Contains the mobile product name and the apple store product id</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>Task of <see cref="PurchaseResult"/> - result after payment completion to Backend (Melretix)</returns>
        /// <exception cref="InvalidProductException">Product is invalid</exception>
        /// <exception cref="PurchaseForbiddenException">User attempts to make a free purchase</exception>
        /// <exception cref="PurchaseFailedException">Purchase is Failed and recovery attempt failed as well</exception>
        /// <exception cref="PaymentTransactionFailedException">Received negative response from Melretix.Payments.</exception>
        /// <exception cref="TransactionNotCreatedException">Transaction was not created</exception>
        /// <exception cref="OperationCanceledException">Cancellation requested</exception>
        /// <exception cref="PurchasingUnavailableException">Initialization resulted in failure</exception>
        Task<PurchaseResult> PurchaseAsync(ProductInfo productInfo, CancellationToken token);

        /// <summary>
        /// Tries to resolve a recoverable(Pending) purchase by product name. Previously purchased, but not consumed or acknowledged purchases<para/>
        /// </summary>
        /// <param name="productName">Android In-App product name. Currently <see cref="ProductInfo.MobileProductName"/> can be used.</param>
        /// <param name="token">Cancellation token</param>
        /// <exception cref="PurchaseIsPendingException">If user exercises payment in Pending state</exception>
        /// <exception cref="OperationCanceledException">Cancellation requested</exception>
        Task<PurchaseResult> RecoverPurchaseAsync(string productName, CancellationToken token);

        /// <summary>
        /// Tries to resolve a product that is in recoverable(Pending or Purchased) state using the produt's purchase token or product name
        /// </summary>
        /// <param name="recoverablePurchase">The recoverable purchase description</param>
        /// <param name="token">Cancellation token</param>
        /// <exception cref="PurchaseIsPendingException">If user exercises payment in Pending state</exception>
        /// <exception cref="OperationCanceledException">Cancellation requested</exception>
        Task<PurchaseResult> RecoverPurchaseAsync(RecoverablePurchase recoverablePurchase, CancellationToken token);

        /// <summary>
        /// Returns purchase tokens for previously purchased but not consumed or acknowledged purchases<para/>
        /// </summary>
        /// <returns>Task of <see cref="RecoverablePurchase"/> collection</returns>
        Task<List<RecoverablePurchase>> GetRecoverablePurchasesAsync();

        /// <summary>
        /// After consumption and acknowledgments are complete, the app-side method is invoked to dispose transaction resources<para/>
        /// I.e., dispose the `transactionTicket` from Melretix.PaymentsService<para/>
        /// For a new purchase the method is invoked automaticly in case of 'success' purchase results<para/>
        /// Early return was implemented to prevent error on recursive call flow<para/>
        /// </summary>
        /// <param name="purchaseResultToAcknowledge">Purchase result to acknowledge</param>
        void Acknowledged(PurchaseResult purchaseResultToAcknowledge);
    }
}
