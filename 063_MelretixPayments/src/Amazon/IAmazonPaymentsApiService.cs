using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;


namespace Melretix.Payments.Amazon
{
    /// <summary>
    /// Interface describes methods of IAmazonPaymentsApiService
    /// </summary>
    [PublicAPI]
    public interface IAmazonPaymentsApiService : IUpdateTransactionApiService
    {

        /// <summary>
        /// Get user's active subscriptions
        /// </summary>
        Task<AmazonSubscriptions> GetUserSubscriptionAsync(CancellationToken cancellationToken);
    }
}
