/*
 * Caches, per product name, what a source delegate reported: available with its product, invalid,
 * or still unknown. A request is answered from the cache when every name is known. Otherwise the
 * source is called outside the lock and the cache is updated from its answer. Either way, callers
 * receive a fresh snapshot of the requested names rather than the shared cache. All access to the
 * shared cache is guarded by locking on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XLog;

namespace InAppPurchases
{
    public class ProductsInventory<TProduct> where TProduct : class
    {
        static readonly Logger Log = LogManager.Default.GetLogger("ProductsInventory");
        public delegate Task<IEnumerable<KeyValuePair<string, TProduct>>> GetAvailableProductsFromSource(string[] productNames, bool force);
        readonly GetAvailableProductsFromSource _getAvailableProductsFromSource;
        internal ProductResultsCache<TProduct> ProductResultsCache { get; } = new ProductResultsCache<TProduct>();
        public IProductResults<TProduct> CachedResults => ProductResultsCache;

        public ProductsInventory(GetAvailableProductsFromSource getAvailableProductsFromSource)
        {
            _getAvailableProductsFromSource = getAvailableProductsFromSource;
        }

        /// <summary>
        /// Duplicate names are dropped first. Example: with A cached as available and B as invalid,
        /// a request for [A, B, A] returns at once without calling the source. A request for [A, C]
        /// calls the source with [A, C] because C is unknown. A forced refresh forgets the
        /// requested names first, so the source is always called.
        /// </summary>
        public async Task<IProductResults<TProduct>> GetAvailableProducts(IEnumerable<string> productNames, bool forceRefresh)
        {
            var uniqProductNames = productNames.Distinct().ToArray();
            lock (ProductResultsCache)
            {
                if (forceRefresh)
                {
                    RemoveFromCache(uniqProductNames);
                }
                else
                {
                    if (TryGetFullSubset(uniqProductNames, out var subsetResult))
                    {
                        return subsetResult;
                    }
                }
            }

            // The source is awaited outside any lock, since C# does not allow await inside a lock
            // block; another call can change the cache meanwhile.
            Exception getProductsFromSourceException = null;
            try
            {
                var availableProducts = await _getAvailableProductsFromSource(uniqProductNames, forceRefresh);
                // A null answer leaves the cache unchanged and is not treated as an error.
                if (availableProducts != null)
                {
                    lock (ProductResultsCache)
                    {
                        Update(uniqProductNames, availableProducts);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Error("Failed to get products.", e);
                getProductsFromSourceException = e;
            }

            ProductResultsCache<TProduct> result;
            lock (ProductResultsCache)
            {
                result = GetKnownSubset(uniqProductNames);
            }
            // The snapshot is a new object not yet shared, so Error is set outside the lock. After
            // a source exception, the snapshot holds only names known before the call, and none of
            // them if a forced refresh had just removed them.
            result.Error = getProductsFromSourceException;
            return result;
        }

        private bool TryGetFullSubset(string[] productNames, out IProductResults<TProduct> subsetResult)
        {
            // An empty request counts as fully known and returns an empty result without calling
            // the source.
            var allPresent = productNames.All(name => ProductResultsCache.AvailableProductsMap.ContainsKey(name) || ProductResultsCache.InvalidProducts.Contains(name));

            if (allPresent)
            {
                subsetResult = GetKnownSubset(productNames);
                return true;
            }

            subsetResult = null;
            return false;
        }

        private ProductResultsCache<TProduct> GetKnownSubset(IEnumerable<string> productNames)
        {
            var result = new ProductResultsCache<TProduct>();
            foreach (var productName in productNames)
            {
                if (ProductResultsCache.InvalidProducts.Contains(productName))
                {
                    result.InvalidProducts.Add(productName);
                }
                else if (ProductResultsCache.AvailableProductsMap.ContainsKey(productName))
                {
                    result.AvailableProductsMap.Add(productName, ProductResultsCache.AvailableProductsMap[productName]);
                }
            }
            return result;
        }

        /// <summary>
        /// Example: a request for [A, C] answered with only A leaves A available and C invalid.
        /// Pairs for names that were not requested are cached as available too.
        /// </summary>
        private void Update(IEnumerable<string> requestedProductNames, IEnumerable<KeyValuePair<string, TProduct>> availableProducts)
        {
            var productNamesLeftToProcess = requestedProductNames.ToList();

            foreach (var productNameProductPair in availableProducts)
            {
                var productName = productNameProductPair.Key;
                var product = productNameProductPair.Value;

                ProductResultsCache.AvailableProductsMap[productName] = product;
                ProductResultsCache.InvalidProducts.Remove(productName);
                productNamesLeftToProcess.Remove(productName);
            }

            foreach (var productName in productNamesLeftToProcess)
            {
                ProductResultsCache.AvailableProductsMap.Remove(productName);
                ProductResultsCache.InvalidProducts.Add(productName);
            }
        }

        /// <summary>
        /// Removes names from both collections so they become unknown and must be fetched again.
        /// </summary>
        private void RemoveFromCache(IEnumerable<string> productNamesToRemove)
        {
            foreach (var productName in productNamesToRemove)
            {
                ProductResultsCache.AvailableProductsMap.Remove(productName);
                ProductResultsCache.InvalidProducts.Remove(productName);
            }
        }
    }
}
