/*
 * Serves both as the inventory's shared cache and as the per-call result handed to callers.
 */
using System;
using System.Collections.Generic;

namespace InAppPurchases
{
    /// <summary>
    /// A name is either in the available map, in the invalid set, or unknown; Error carries a fetch
    /// exception on returned results.
    /// </summary>
    class ProductResultsCache<TProduct> : IProductResults<TProduct> where TProduct : class
    {
        internal readonly Dictionary<string, TProduct> AvailableProductsMap = new Dictionary<string, TProduct>();

        public IEnumerable<TProduct> AvailableProducts => AvailableProductsMap.Values;
        public HashSet<string> InvalidProducts { get; } = new HashSet<string>();
        public bool TryGetAvailableProduct(string name, out TProduct product) => AvailableProductsMap.TryGetValue(name, out product);
        public Exception Error { get; internal set; }
    }
}
