/*
 * Provider that always initializes successfully and whose source returns no products, so the
 * inventory marks every requested name as invalid.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace InAppPurchases
{
    public class ProductProviderStub : ProductProvider
    {
        public override Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        protected override Task<IEnumerable<KeyValuePair<string, Product>>> GetAvailableProductsFromSource(string[] productNames, bool invalidateCache)
        {
            return Task.FromResult(new KeyValuePair<string, Product>[0] as IEnumerable<KeyValuePair<string, Product>>);
        }
    }
}
