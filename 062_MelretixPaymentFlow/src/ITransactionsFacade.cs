namespace Melretix.PaymentFlow
{
    using System.Threading;
    using System.Threading.Tasks;
    using InAppPurchases;
    using Melretix.Payments.Models.Transactions;
    using Melretix.PaymentFlow.Models;

    /// <summary>
    /// Backend transaction lifecycle: create, wait, cancel, acknowledge.
    /// </summary>
    public interface ITransactionsFacade
    {
        /// <summary>
        /// Creates a transaction for the specified product.
        /// </summary>
        Task<Transaction> CreateTransactionAsync(ProductInfo productInfo, CancellationToken token);

        /// <summary>
        /// Waits for the transaction to reach a final status.
        /// </summary>
        Task<TransactionStatus> WaitForTransactionToCompleteAsync(long transactionTicket, CancellationToken token);

        /// <summary>
        /// Cancels the transaction.
        /// </summary>
        Task CancelTransactionAsync(long transactionTicket, CancellationToken token);

        /// <summary>
        /// Acknowledges the transaction.
        /// </summary>
        Task AcknowledgeTransactionAsync(long transactionTicket, CancellationToken token);
    }

    public interface ITransactionsFacade<in TPurchase> : ITransactionsFacade where TPurchase : Purchase
    {
        /// <summary>
        /// A null transactionTicket means the purchase is being recovered without a known ticket.
        /// </summary>
        Task<TransactionStatus> UpdateTransactionAsync(TPurchase purchase, long? transactionTicket, CancellationToken token);
    }
}
