/*
 * Declares an asynchronous lookup from a product name to its SkuType.
 */
using System.Threading.Tasks;

namespace InAppPurchases
{
    public interface ISkuTypeProvider
    {
		Task<SkuType> GetSkuType(string productName);
    }
}
