using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Melretix.Payments.Models.Batch;

namespace Melretix.Payments
{
    /// <summary>
    /// Interface describes methods of IPaymentPageBatchApiService
    /// </summary>
    [PublicAPI]
    public interface IPaymentPageBatchApiService
    {
        /// <summary>
        /// Get payment pages by pageIds
        /// </summary>
        /// <param name="pageIds">List of Page Identifiers</param>
        /// <param name="token">Cancellation token</param>
        Task<PaymentPageBatchResponse> GetPaymentPagesByPageIdsAsync(IEnumerable<int> pageIds, CancellationToken token);

        /// <summary>
        /// Get payment pages by page type ids
        /// </summary>
        /// <param name="pageTypeIds">List of Page Type Identifiers</param>
        /// <param name="token">Cancellation token</param>
        Task<PaymentPageBatchResponse> GetPaymentPagesByPageTypesAsync(IEnumerable<int> pageTypeIds, CancellationToken token);
    }
}
