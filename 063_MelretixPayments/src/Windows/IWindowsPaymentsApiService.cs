using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Melretix.Payments.Models.Transactions;

#nullable enable

namespace Melretix.Payments.Windows
{
    /// <summary>
    /// Interface describes methods of IWindowsPaymentsApiService
    /// </summary>
    [PublicAPI]
    public interface IWindowsPaymentsApiService
    {
        /// <summary>
        /// Get access token for interaction with Windows Store API
        /// </summary>
        Task<WindowsAccessToken> GetAccessTokenAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Update transaction details, for interactions with microsoft store payment
        /// </summary>
        Task<TransactionStatus> UpdateTransactionAsync(WindowsUpdateTransactionParameters parameters, CancellationToken token);

        /// <summary>
        /// Get list of microsoft transactions identifiers
        /// </summary>
        Task<WindowsSubscriptions> GetUserSubscriptionAsync(CancellationToken cancellationToken);
    }
}
