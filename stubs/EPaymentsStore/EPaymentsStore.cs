// Stand-in for the ePayments store that the payment flow buys through (the
// IEPaymentsPurchaseService that no part of the program implements). It sells only once
// AuthorizeAsync has handed it a token. A purchase ends unpaid (the buyer cancels) unless a test's
// own call has marked the product paid or pending; the store then holds the purchase until it is
// fulfilled, and a test's SetPaid completes a held pending one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace InAppPurchases.EPayments
{
    public class EPaymentsStore : IEPaymentsPurchaseService<EPaymentsPurchase>
    {
        private readonly object _lock = new object();
        private readonly HashSet<string> _paid = new HashSet<string>();
        private readonly HashSet<string> _pending = new HashSet<string>();
        private readonly List<EPaymentsPurchase> _held = new List<EPaymentsPurchase>();
        private int _orders;

        public event Action<string> PurchaseRequested = p => { };
        public event Action<EPaymentsPurchase> PurchaseRestored = p => { };

        public PurchaseType PurchaseType => PurchaseType.EPayments;
        public bool CanMakePayments => AuthenticationToken != null;
        public string AuthenticationToken { get; private set; }

        public Task AuthorizeAsync(string authenticationToken)
        {
            AuthenticationToken = authenticationToken;
            return Task.CompletedTask;
        }

        public Task<bool> Initialize() => Task.FromResult(CanMakePayments);

        public Task<bool> IsAvailable(string productName) => Task.FromResult(true);

        public Task<bool> IsUnfulfilled(string productName)
        {
            lock (_lock) return Task.FromResult(_held.Any(p => p.ProductName == productName && p.Status == PurchaseStatus.Purchased));
        }

        public Task OpenPaymentSettings() => Task.CompletedTask;

        /// <summary>A test's call: the next purchase of the product is paid, and a held pending one completes.</summary>
        public void SetPaid(string productName)
        {
            EPaymentsPurchase completed;
            lock (_lock)
            {
                completed = _held.FirstOrDefault(p => p.ProductName == productName && p.Status == PurchaseStatus.Pending);
                if (completed == null)
                    _paid.Add(productName);
                else
                    completed.Status = PurchaseStatus.Purchased;
            }

            if (completed != null)
                PurchaseRestored(completed);
        }

        /// <summary>A test's call: the next purchase of the product waits for payment.</summary>
        public void SetPending(string productName)
        {
            lock (_lock) _pending.Add(productName);
        }

        public Task<EPaymentsPurchase> Purchase(string productName)
        {
            if (!CanMakePayments)
                throw new InvalidOperationException("The store has no authentication token.");

            PurchaseRequested(productName);
            var purchase = new EPaymentsPurchase { ProductName = productName, SkuType = SkuType.InApp, Status = PurchaseStatus.UserCanceled };
            lock (_lock)
            {
                if (_paid.Remove(productName))
                    purchase.Status = PurchaseStatus.Purchased;
                else if (_pending.Remove(productName))
                    purchase.Status = PurchaseStatus.Pending;

                if (purchase.Status != PurchaseStatus.UserCanceled)
                {
                    var orderId = "order-" + ++_orders;
                    purchase.PurchaseData = $"{{\"orderId\":\"{orderId}\",\"productId\":\"{productName}\"}}";
                    purchase.PurchaseSignature = orderId;
                    _held.Add(purchase);
                }
            }

            return Task.FromResult(purchase);
        }

        public Task<bool> Fulfill(EPaymentsPurchase purchase)
        {
            lock (_lock) return Task.FromResult(purchase.Status == PurchaseStatus.Purchased && _held.Remove(purchase));
        }

        public Task<List<EPaymentsPurchase>> GetPurchases(SkuType skuType = SkuType.Undefined)
        {
            lock (_lock) return Task.FromResult(_held.Where(p => skuType == SkuType.Undefined || p.SkuType == skuType).ToList());
        }
    }
}
