using System.Threading.Tasks;

namespace InAppPurchases.Facebook
{
    /// <summary>
    /// Looks up whether a Facebook product is a one-time purchase or a subscription.
    /// </summary>
    public interface IFacebookSkuTypeProvider
    {
        /// <summary>
        /// Get sku type by product name
        /// </summary>
        /// <returns>Task associated with sku type</returns>
        Task<SkuType> GetSkuTypeAsync(string productName);
    }
}
