using System.Collections.Generic;
using System.Threading.Tasks;
using Telrania.Purchases.EPayments.Models;

namespace Telrania.Purchases.EPayments {
    /// <summary>
    /// Asynchronous contract for the ePayments store; product type arguments take the strings in
    /// its ProductType class.
    /// </summary>
    public interface IEPaymentsSdk {
        /// <summary>
        /// Gets list of ProductDetails
        /// </summary>
        /// <param name="productIds"></param>
        /// <param name="locale">Product locale to retrieve.</param>
        /// <returns></returns>
        Task<ProductDetailsResponse> GetProductDetails(List<string> productIds, string locale = "en");

        /// <summary>
        /// Opens a checkout screen to purchase a single or multiple products.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="extras"></param>
        /// <returns></returns>
        Task<StartPurchaseResponse> StartPurchase(string productId, StartPurchaseExtras extras = null);

        /// <summary>
        /// Consumes an existing purchase.
        /// Purchases need to be consumed to allow a client to purchase the item again.
        /// </summary>
        /// <param name="purchaseToken"></param>
        /// <returns></returns>
        Task<CommonResponse> ConsumePurchase(string purchaseToken);

        /// <summary>
        /// Retrieves a list of unacknowledged transactions based on purchase state
        /// </summary>
        /// <param name="productType"></param>
        /// <returns></returns>
        Task<TransactionsResponse> GetApprovedUnacknowledgedTransactions(string productType);
        
        /// <summary>
        /// Opens the subscription payment management details page at SKU/Google Play.
        /// </summary>
        /// <param name="extras"></param>
        /// <returns></returns>
        Task<CommonResponse> OpenPaymentSettings(OpenPaymentSettingsExtras extras = null);
    }
}
