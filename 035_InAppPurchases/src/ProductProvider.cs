/*
 * Base for product sources. A subclass supplies initialization and the raw fetch, and every lookup
 * goes through a ProductsInventory that caches results per name. GetProduct is a one-name call to
 * GetAvailableProducts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace InAppPurchases
{
    public abstract class ProductProvider : IProductProvider
    {
        public abstract Task<bool> Initialize();
        protected abstract Task<IEnumerable<KeyValuePair<string, Product>>> GetAvailableProductsFromSource(string[] productNames, bool invalidateCache);

        public IProductResults<Product> CachedProductResults => Inventory.ProductResultsCache;
        ProductsInventory<Product> Inventory { get; }

        protected ProductProvider()
        {
            // The abstract fetch method is handed to the inventory as its source delegate, so the
            // inventory calls the subclass override.
            Inventory = new ProductsInventory<Product>(GetAvailableProductsFromSource);
        }

        public async Task<Product> GetProduct(string productName)
        {
            if (String.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            var result = await GetAvailableProducts(new[] {productName});
            // Yields null when the name ended up invalid or the fetch failed; the result's Error
            // is not inspected here.
            result.TryGetAvailableProduct(productName, out Product product);

            return product;
        }

        public Task<IProductResults<Product>> GetAvailableProducts(string[] productNames, bool forceRefresh = false)
        {
            // A null array also throws ArgumentNullException, raised by Any.
            if (productNames.Any(String.IsNullOrEmpty))
            {
                throw new ArgumentNullException(nameof(productNames), "Array has null or empty product name.");
            }

            return Inventory.GetAvailableProducts(productNames, forceRefresh);
        }
    }
}
