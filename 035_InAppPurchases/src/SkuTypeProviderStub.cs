/*
 * Answers every SKU type query at once with SkuType.InApp, whatever the product name, including
 * null.
 */
using System.Threading.Tasks;

namespace InAppPurchases
{
    public class SkuTypeProviderStub : ISkuTypeProvider
    {
        public Task<SkuType> GetSkuType(string productName)
        {
            return Task.FromResult(SkuType.InApp);
        }
    }
}
