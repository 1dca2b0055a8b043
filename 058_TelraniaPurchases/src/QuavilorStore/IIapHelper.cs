using System.Collections.Generic;
using System.Threading.Tasks;
using Telrania.Purchases.QuavilorStore.Models;

namespace Telrania.Purchases.QuavilorStore {
    /// <summary>
    /// Quavilor store helper; call SetOperationMode before the other calls so they run in the
    /// intended test or production mode.
    /// </summary>
    public interface IIapHelper {
        
        /// <summary>
        /// Used to set in-app billing mode
        /// </summary>
        /// <param name="mode"></param>
        void SetOperationMode(OperationMode mode);
        
        /// <summary>
        /// Used to get the list of purchase items for which the viewer is entitled.
        /// All the subsuction items and inapppurchase items, that has been purchased successfully
        /// </summary>
        /// <param name="productType">the type of purchase item (<see cref="ProductType"/>)</param>
        /// <returns></returns>
        Task<OwnedProductResult> GetOwnedList(string productType);
        
        /// <summary>
        /// Used to get the list of purchase items for corresponding item ids. The product list from Quavilor Apps seller portal
        /// </summary>
        /// <param name="productIds">A list of product id's</param>
        /// <returns></returns>
        Task<ProductInfoResult> GetProductsDetails(List<string> productIds);
        
        /// <summary>
        /// Used to start a new in-app purchase dialog for a purchase item.
        /// </summary>
        /// <param name="itemId">Item id to be purchased</param>
        /// <param name="passThroughParam">User's custom private string</param>
        /// <returns></returns>
        Task<PurchasedInfo> StartPayment(string itemId, string passThroughParam);
        
        /// <summary>
        /// sed to consume items that are only purchasable once. Depending upon the need of the item type, developer
        /// should consume the owned product. After consuming the product, product is usually spent by the user and
        /// he can purchase the item again. Consume and acknowledge are used synonomously
        /// </summary>
        /// <param name="purchaseIds"></param>
        /// <returns></returns>
        Task<ConsumeResult> ConsumePurchasedItems(List<string> purchaseIds);
    }
}
