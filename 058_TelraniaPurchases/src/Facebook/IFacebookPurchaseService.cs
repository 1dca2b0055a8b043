using System;
using System.Threading.Tasks;
using Telrania.Purchases.Facebook.Models;

namespace Telrania.Purchases.Facebook {
    /// <summary>
    /// https://developers.facebook.com/docs/javascript/reference/FB.init/v3.2
    /// </summary>
    public interface IFacebookPurchaseService : IDisposable {
        /// <summary>
        /// Must finish before Purchase is used. The defaults match the Facebook JavaScript SDK init
        /// options, and the result reports whether init succeeded.
        /// </summary>
        Task<bool> Init(string appId,
            bool attemptToLogin = true,
            bool cookie = true,
            bool logging = true,
            bool status = true,
            bool xfbml = false,
            bool frictionlessRequests = false,
            string javascriptSDKLocale = "en_US",
            bool loadDebugJSSDK = false);

        /// <summary>
        ///   https://developers.facebook.com/docs/payments/request/getting-started
        /// </summary>
        /// <param name="product">The URL for the product or item you want to sell. Your product or item page should include Open Graph tags.</param>
        /// <param name="quantity">The number of items. By default, the number is 1. The users can choose to update this number along with the version and price of the item, if you've specified these other fields. Use quantity_min and quantity_max to set the range for the available quantity if appropriate. </param>
        /// <param name="quantityMin">Sets the minimum quantity value in the quantity selector menu. This field can only be used if the quantity field isn't explicitly set. Defaults to 1.</param>
        /// <param name="quantityMax">Sets the maximum quantity value in the quantity selector menu. This field can only be used if the quantity field isn't explicitly set. Defaults to 99.</param>
        /// <param name="action">You have to call it always the same to gather future metrics. </param>
        /// <param name="method">Always set to pay.</param>
        /// <param name="requestId">A unique identifier for the request. This is echoed back in the (optional) API callback and is also included in the API callback's signed_request.</param>
        /// <param name="pricepointId">The entry code matching this item, as returned by the Adyen.bill method. The code is returned in the pricepoints field on the developer payment page. You can use this field to manage pricing in your app without having to manage updates to prices.
        /// We strongly recommend using pricepoint_id with App Points to guarantee consistent pricing and to make sure you don't have to constantly update your app when Facebook changes App Points and pricepoints.</param>
        /// <param name="testCurrency">Test Currency</param>
        /// <returns></returns>
        Task<FBPurchaseResult> Purchase(string product, int quantity = 1, int? quantityMin = null,
            int? quantityMax = null, string action = "purchaseitem", string method = "pay",
            string requestId = "request_id", string pricepointId = "pricepoint_id",
            string testCurrency = "test_currency");
    }
}
