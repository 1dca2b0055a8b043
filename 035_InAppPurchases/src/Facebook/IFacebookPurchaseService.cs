/*
 * Facebook purchase service that adds purchases made from explicit request parameters, plus
 * modifying, changing and cancelling a subscription by its id.
 */
using System.Threading.Tasks;

namespace InAppPurchases.Facebook
{
    public interface IFacebookPurchaseService : IPurchaseService<FacebookPurchase>
    {
        Task<FacebookPurchase> RequestPurchase(PurchaseRequestParameters requestParameters);
        Task ModifySubscription(string subscriptionId);
        Task ChangeSubscription(string productUrl, string subscriptionId);
        Task CancelSubscription(string subscriptionId);
    }
}
