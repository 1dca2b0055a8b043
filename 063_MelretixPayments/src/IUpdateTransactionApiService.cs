using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Melretix.Payments.Models.Transactions;

namespace Melretix.Payments
{
    /// <summary>
    /// Interface describes methods of IUpdateTransactionApiService
    /// </summary>
    [PublicAPI]
    public interface IUpdateTransactionApiService
    {
        /// <summary>
        /// Update transaction details
        /// </summary>
        Task<TransactionStatus> UpdateTransactionAsync(UpdateTransactionParameters parameters, CancellationToken token);
    }
}
