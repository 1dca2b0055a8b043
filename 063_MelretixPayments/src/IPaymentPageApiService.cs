using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Melretix.Payments.Models.Page;

namespace Melretix.Payments
{
    /// <summary>
    /// Interface describes methods of IPaymentPageApiService
    /// </summary>
    [PublicAPI]
    public interface IPaymentPageApiService
    {
        /// <summary>
        /// Method to retrieve products by pageId
        ///
        /// You need to call this method on game loading in order to get active Payment Page
        /// </summary>
        /// <param name="pageId">Page identifier</param>
        /// <param name="restoreFromCache">
        /// In case this is true the method will check for
        /// responses in cache (if found and version is actual - response is returned in cache, else a request
        /// to the server was made). otherwise the method will require response and update cache
        /// </param>
        /// <param name="token">Cancellation token</param>
        Task<PaymentPage> GetPaymentPageByIdAsync(int pageId, bool restoreFromCache, CancellationToken token);

        /// <summary>
        /// Method to retrieve products by page attribute identifier
        ///
        /// You will need to call this method if you want to show popup from ad
        /// </summary>
        /// <param name="pageAttributeId">Page attribute identifier</param>
        /// <param name="restoreFromCache">
        ///  In case this is true the method will check for
        /// responses in cache (if found and version is actual - response is returned in cache, else a request
        /// to the server was made). otherwise the method will require response and update cache
        /// </param>
        /// <param name="token">Cancellation token</param>
        Task<PaymentPage> GetPaymentPageByAttributeAsync(int pageAttributeId, bool restoreFromCache, CancellationToken token);

        /// <summary>
        /// Method to retrieve products by page type identifier
        ///
        /// You will need to call this method if you want to show some page which configurable type was
        /// described on admin side
        /// </summary>
        /// <param name="pageTypeId">Custom event identifier</param>
        /// <param name="token">Cancellation token</param>
        Task<PaymentPage> GetPaymentPageByTypeAsync(int pageTypeId, CancellationToken token);

        /// <summary>
        /// Method to retrieve products by its identifiers
        /// </summary>
        /// <param name="pageIds">List of product identifiers</param>
        /// <param name="token">Cancellation token</param>
        Task<PaymentPage> GetPaymentPageByIdsAsync(IEnumerable<int> pageIds, CancellationToken token);
    }
}
