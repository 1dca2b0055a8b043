/*
 * Simulates a store in memory. PurchaseProduct immediately returns a Purchased in-app purchase and
 * keeps it in a list until it is fulfilled. Recovery returns that list after removing the
 * purchases flagged Failed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melretix.PaymentFlow.Models;
using static System.Threading.Tasks.Task;

namespace Melretix.PaymentFlow.Ips
{
    public class IpsPurchaseServiceFacade : IPurchaseServiceFacade<IpsPurchase>
    {
        /// <summary>
        /// Holds only the purchases made through this instance. The list is not persisted, so a new
        /// instance starts empty.
        /// </summary>
        private readonly List<IpsPurchase> _recoveryList = new List<IpsPurchase>();

        public Task<List<IpsPurchase>> GetRecoverablePurchases()
        {
            _recoveryList.RemoveAll(p => p.Failed);
            // Returns the live list itself, not a copy, so later purchases and fulfillments change
            // what the caller holds.
            return FromResult(_recoveryList);
        }

        /// <summary>
        /// Returns false when the purchase is not in the list.
        /// </summary>
        public Task<bool> FulfillPurchase(IpsPurchase purchase) => FromResult(_recoveryList.Remove(purchase));

        public Task<bool> EnsureInitialized() => FromResult(true);

        public Task<IpsPurchase> PurchaseProduct(PaymentRequestInfo paymentRequestInfo)
        {
            var purchase = new IpsPurchase
            {
                ProductName = paymentRequestInfo.ProductInfo.MobileProductName,
                Status = InAppPurchases.PurchaseStatus.Purchased,
                SkuType = InAppPurchases.SkuType.InApp
            };

            _recoveryList.Add(purchase);
            return FromResult(purchase);
        }
    }
}
