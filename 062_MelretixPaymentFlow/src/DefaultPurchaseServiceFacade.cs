/*
 * Adapts an IPurchaseService to the facade interface that PaymentFlowService calls, and passes
 * fulfillment and purchase calls straight through. Recoverable purchases are the in-app purchases
 * whose status is Purchased. Readiness is checked through CanMakePayments, with one
 * re-initialization attempt when it is false. Every member is virtual, so a subclass can replace a
 * single step.
 */
using System.Collections.Generic;
using InAppPurchases;
using System.Linq;
using System.Threading.Tasks;
using Melretix.PaymentFlow.Models;
using XLog;

namespace Melretix.PaymentFlow
{
    public class DefaultPurchaseServiceFacade<TPurchase> : IPurchaseServiceFacade<TPurchase>
        where TPurchase : Purchase
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(DefaultPurchaseServiceFacade<TPurchase>));
        private readonly IPurchaseService<TPurchase> _purchaseService;

        public DefaultPurchaseServiceFacade(IPurchaseService<TPurchase> purchaseService)
        {
            _purchaseService = purchaseService;
        }

        public virtual async Task<List<TPurchase>> GetRecoverablePurchases()
        {
            // Only SkuType.InApp is queried, so subscription purchases never reach the recovery
            // list from this facade.
            var purchasedItems = await _purchaseService.GetPurchases(SkuType.InApp).ConfigureAwait(false);
            return purchasedItems.Where(p => p.Status == PurchaseStatus.Purchased).ToList();
        }

        public virtual Task<bool> FulfillPurchase(TPurchase purchase)
        {
            return _purchaseService.Fulfill(purchase);
        }

        public virtual async Task<bool> EnsureInitialized()
        {
            if (_purchaseService.CanMakePayments)
            {
                return true;
            }

            Log.Warn("Purchase service is not initialized! Reinitializing...");
            // A true result from Initialize is not enough: CanMakePayments is read again and must
            // also be true, or false is returned.
            if (await _purchaseService.Initialize())
            {
                if (_purchaseService.CanMakePayments)
                {
                    Log.Debug("Purchase service successfully reinitialized.");
                    return true;
                }
            }

            return false;
        }

        public virtual Task<TPurchase> PurchaseProduct(PaymentRequestInfo paymentRequestInfo)
        {
            // Only the mobile product name reaches the store; the transaction ticket stays with
            // the caller.
            return _purchaseService.Purchase(paymentRequestInfo.ProductInfo.MobileProductName);
        }
    }
}
