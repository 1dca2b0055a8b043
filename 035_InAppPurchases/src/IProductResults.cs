using System;
using System.Collections.Generic;

namespace InAppPurchases
{
    /// <summary>
    /// Contains results of retrieving products from a payment service.
    /// </summary>
    public interface IProductResults<TProduct> where TProduct : class
    {
        /// <summary>
        /// Gets available products.
        /// </summary>
        IEnumerable<TProduct> AvailableProducts { get; }

        /// <summary>
        /// Gets invalid products.
        /// </summary>
        HashSet<string> InvalidProducts { get; }

        /// <summary>
        /// Returns false when the product is not among the available ones.
        /// </summary>
        bool TryGetAvailableProduct(string name, out TProduct product);

        /// <summary>
        /// Gets error which was occured while retrieving products from a payment service.
        /// </summary>
        /// <remarks>
        /// Make sure <c>null</c> was returned before using <see cref="AvailableProducts"/>
        /// </remarks>
        Exception Error { get; }
    }
}
