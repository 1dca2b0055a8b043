using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

#nullable enable

namespace Melretix.Payments.EPayments
{
    /// <summary>
    /// Interface describes methods of IEPaymentsApiService
    /// </summary>
    [PublicAPI]
    public interface IEPaymentsApiService : IUpdateTransactionApiService
    {

        /// <summary>
        /// Get token for work with PRAS services
        /// </summary>
        Task<PrasToken> GetPrasTokenAsync(CancellationToken cancellationToken);
    }
}
