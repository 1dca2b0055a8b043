using System.Threading;
using System.Threading.Tasks;
using Telrania.Purchases.Amazon.Models;

namespace Telrania.Purchases.Amazon
{
    /// <summary>
    /// Asynchronous wrapper over the Amazon purchasing calls; only NotifyFulfillment returns
    /// nothing to wait on.
    /// </summary>
    public interface IAmazonSdkPurchasingService
    {
        /// <summary>
        /// Gets Amazon's user data. This includes Amazon ID, Amazon Email, Region, Market place, ect.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<UserDataResponse> GetUserDataAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Starts the purchasing process.
        /// </summary>
        /// <param name="sku"></param>
        /// <returns></returns>
        Task<PurchaseResponse> PurchaseAsync(string sku);

        /// <summary>
        /// Gets the info about purchases made by a user.
        /// </summary>
        /// <param name="fullUpdate">If true, all purchases will be returned, not just new ones since the last call.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<PurchaseUpdatesResponse> GetPurchaseUpdatesAsync(bool fullUpdate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the info about the prices of the products.
        /// </summary>
        /// <param name="productNames"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ProductDataResponse> GetProductDataAsync(string[] productNames, CancellationToken cancellationToken = default);

        /// <summary>
        /// Notifies Amazon's servers that the buyer received the item. This needs to be done only once for consumables.
        /// </summary>
        /// <param name="receiptId"></param>
        void NotifyFulfillment(string receiptId);
    }
}
