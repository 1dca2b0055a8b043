using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Melretix.Payments.Models.Page;
using Melretix.Payments.Models.Transactions;
using TransactionStatus = Melretix.Payments.Models.Transactions.TransactionStatus;

namespace Melretix.Payments
{
    /// <summary>
    /// Interface describes methods of ITransactionsApiService
    /// </summary>
    [PublicAPI]
    public interface ITransactionsApiService
    {
        /// <summary>
        /// Creates new transaction.
        ///
        /// <list type="bullet">
        /// <item>Game client calls this method to create transaction.</item>
        /// <item>Player can proceed to payment process after this method is successfully completed.</item>
        /// </list>
        ///
        /// <note type="info">
        /// Transaction creation may fail.
        /// Please inspect <see cref="Melretix.Api.Exceptions.ApiException.Code"/> in such case.
        /// For detailed API error codes please refer to instruction on developer site of the project you want get acquainted with.
        /// </note>
        /// </summary>
        /// <param name="pageAttributeId">Page attribute ID</param>
        /// <param name="transactionSourceTypeId">Specify transactionSourceTypeId which was stored on device, null for standard source</param>
        Task<Transaction> CreateTransactionAsync(long pageAttributeId, long? transactionSourceTypeId, CancellationToken token);

        /// <summary>
        /// Get transaction status
        /// </summary>
        /// <param name="transactionTicket">Transaction ticket</param>
        Task<TransactionStatus> GetTransactionStatusAsync(long transactionTicket, CancellationToken token);

        /// <summary>
        /// Cancel transaction
        ///
        /// <note type="info">
        /// Cancelled transactions won't affect anything. SR points aren't awarded.
        /// </note>
        /// <note type="warning">
        /// You should use this method instead of <see cref="AcknowledgeTransactionAsync(long, CancellationToken)"/> if you don't want
        /// user to get some points in return.
        /// </note>
        /// </summary>
        /// <param name="transactionTicket">Transaction ticket</param>
        Task CancelTransactionAsync(long transactionTicket, CancellationToken token);

        /// <summary>
        /// Acknowledge transaction status
        ///
        /// <note type="info">
        /// You have to call this method after you've acknowledged transaction using billing library.
        /// </note>
        /// </summary>
        /// <param name="transactionTicket">Transaction ticket</param>
        Task AcknowledgeTransactionAsync(long transactionTicket, CancellationToken token);
    }
}
