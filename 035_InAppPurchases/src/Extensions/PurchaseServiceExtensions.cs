/*
 * Passes extra data to a purchase only when the service can take it.
 */
using System.Threading.Tasks;

namespace InAppPurchases.Extensions
{
    internal static class PurchaseServiceExtensions
    {
        public static Task<TPurchase> PurchaseWithExtra<TPurchase, TExtra>(this 
            IPurchaseService<TPurchase> service, string productName, TExtra extra) where TPurchase : Purchase
        {
            // A service that does not implement the extra-taking interface gets a plain Purchase
            // call, and the extra is dropped without notice.
            return service is IPurchaseService<TPurchase, TExtra> purchaseService 
                ? purchaseService.Purchase(productName, extra) 
                : service.Purchase(productName);
        }
    }
}
