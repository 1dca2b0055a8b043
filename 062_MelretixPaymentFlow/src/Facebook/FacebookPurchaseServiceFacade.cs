/*
 * Adapts the Facebook purchase service to the payment flow. PurchaseProduct picks request
 * parameters by SKU type, logs and publishes the request, then keeps purchased or pending results
 * in memory with their request info. GetRecoverablePurchases lists only those kept purchases, and
 * FulfillPurchase drops one before delegating. GetRequestInfoForPurchase lets the transactions
 * facade find a purchase's ticket.
 */
namespace Melretix.PaymentFlow.Facebook
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using InAppPurchases;
    using InAppPurchases.Facebook;
    using Melretix.Metronome.Abstractions;
    using Melretix.PaymentFlow.Facebook.Instrumentation;
    using Melretix.PaymentFlow.Models;

    /// <summary>
    /// Purchase service facade for Facebook.
    /// </summary>
    internal class FacebookPurchaseServiceFacade : DefaultPurchaseServiceFacade<FacebookPurchase>
    {
        /// <summary>
        /// Holds unfulfilled purchases made through this instance, keyed by the purchase's own
        /// equality; the map lives only in memory, so it is empty for a new instance.
        /// </summary>
        private readonly Dictionary<FacebookPurchase, PaymentRequestInfo> _unfulfilledPurchases = new();
        private readonly string _serviceBaseUrl;
        private readonly IFacebookPurchaseService _facebookPurchaseService;
        private readonly IFacebookProductProvider _facebookProductProvider;

        public FacebookPurchaseServiceFacade(string serviceBaseUrl, IFacebookPurchaseService facebookPurchaseService, IFacebookProductProvider facebookProductProvider) : base(facebookPurchaseService)
        {
            _serviceBaseUrl = serviceBaseUrl;
            _facebookPurchaseService = facebookPurchaseService;
            _facebookProductProvider = facebookProductProvider;
        }

        public override async Task<FacebookPurchase> PurchaseProduct(PaymentRequestInfo paymentRequestInfo)
        {
            var requestParameters = new PurchaseRequestParameters();
            var skuType = await _facebookProductProvider.GetSkuTypeAsync(paymentRequestInfo.ProductInfo.MobileProductName);
            requestParameters.SkuType = skuType;
            requestParameters.ProductName = paymentRequestInfo.ProductInfo.MobileProductName;

            switch (skuType)
            {
                case SkuType.Subscription:
                    // Subscriptions point at a per-transaction backend path. Trailing slashes on
                    // the base URL are trimmed, so exactly one slash precedes the path, and ticket
                    // 42 ends the URL in subscription/42.
                    requestParameters.ProductUrl = _serviceBaseUrl.TrimEnd('/') + $"/facebook-products/public/transaction/subscription/{paymentRequestInfo.TransactionTicket}";
                    break;

                case SkuType.InApp:
                    requestParameters.ProductUrl = _facebookProductProvider.GetProductUrl(requestParameters.ProductName);
                    // In-app products use the provider's product URL, the ticket as request ID and
                    // a quantity of 1; any other SKU type leaves URL, request ID and quantity
                    // unset.
                    requestParameters.RequestId = paymentRequestInfo.TransactionTicket.ToString();
                    requestParameters.Quantity = 1;
                    break;
            }

            FacebookMetronomeExtension.FacebookPurchaseRequested(MetronomeManager.Instance, paymentRequestInfo, requestParameters);

            var purchase = await _facebookPurchaseService.RequestPurchase(requestParameters);

            // Only add the Purchase to unfulfilled list in 'Purchase' or 'Pending' status, since
            // only those statuses should be handled by payment flow service and backend.
            if (purchase.Status is PurchaseStatus.Purchased or PurchaseStatus.Pending)
            {
                // Dictionary.Add throws if an equal purchase is already stored.
                _unfulfilledPurchases.Add(purchase, paymentRequestInfo);
            }

            return purchase;
        }

        public override Task<bool> FulfillPurchase(FacebookPurchase purchase)
        {
            // The purchase is removed before the base call, so it stops being listed as
            // recoverable whatever the base fulfilment returns.
            _unfulfilledPurchases.Remove(purchase);

            return base.FulfillPurchase(purchase);
        }

        public override Task<List<FacebookPurchase>> GetRecoverablePurchases()
        {
            // Returns a snapshot list, so later additions and removals do not change it.
            return Task.FromResult(_unfulfilledPurchases.Keys.ToList());
        }

        public PaymentRequestInfo GetRequestInfoForPurchase(FacebookPurchase purchase)
        {
            // An unknown purchase yields the default PaymentRequestInfo value.
            _unfulfilledPurchases.TryGetValue(purchase, out var purchaseInfo);

            return purchaseInfo;
        }
    }
}
