/*
 * Exposes the payment service's product catalog through the shared ProductProvider base class. The
 * base class calls GetAvailableProductsFromSource, which forwards the names to
 * EPaymentsPurchaseService.GetProductsInfo and pairs each product with its Sku.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace InAppPurchases.EPayments
{
    public class EPaymentsProductProvider<TExtra> : ProductProvider where TExtra : IEPaymentsPurchaseExtra
    {
        private readonly EPaymentsPurchaseService<TExtra> _purchaseService;

        public EPaymentsProductProvider(EPaymentsPurchaseService<TExtra> purchaseService)
        {   
            _purchaseService = purchaseService;
        }

        /// <summary>
        /// No setup happens here, so this completes at once with true; the service is initialized
        /// separately.
        /// </summary>
        public override Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// invalidateCache is not used, so every call goes to the service; if the service is not
        /// initialized, its exception comes out of the awaited task.
        /// </summary>
        protected override async Task<IEnumerable<KeyValuePair<string, Product>>> GetAvailableProductsFromSource(string[] productNames, bool invalidateCache)
        {
            var products = await _purchaseService.GetProductsInfo(productNames);

            return products.Select(p => new KeyValuePair<string, Product>(p.Sku, p));
        }
    }
}
