/*
 * Defines the product availability results and a provider that initializes, fetches one product,
 * or fetches several by name.
 */
using System.Threading.Tasks;

namespace InAppPurchases
{
    /// <summary>
    /// Values are explicit, so reordering members keeps each numeric value unchanged.
    /// </summary>
    public enum ProductAvailabilityResult
    {
        Available = 0,
        NotAvailable = 1,
        StoreNotInitialized = 2,
        Failed = 3
    }
    
    public interface IProductProvider
    {
        IProductResults<Product> CachedProductResults { get; }

        Task<bool> Initialize();

        Task<Product> GetProduct(string productName);
        Task<IProductResults<Product>> GetAvailableProducts(string[] productNames, bool forceRefresh = false);
    }
}
