using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Melretix.Payments.Models.Transactions;

namespace Melretix.Payments
{
    /// <summary>
    /// Interface describes methods of IInternalPurchaseApiService
    /// </summary>
    [PublicAPI]
    public interface IInternalPurchaseApiService
    {
        /// <summary>
        /// Returns transaction hash. Possible to use when transaction rewarded by internal purshase
        /// </summary>
        /// <param name="transactionTicket">Transaction ticket</param>
        Task<TransactionStatus> UpdateTransactionAsync(long transactionTicket, CancellationToken token);
    }
}
