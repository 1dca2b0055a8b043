/*
 * Defines three layers of purchase service: a store-agnostic base covering availability,
 * fulfillment checks and payment settings; a typed layer that purchases, fulfills, lists and
 * announces restored purchases; and a layer that also accepts extra data with a purchase.
 * PurchaseServiceExtensions.PurchaseWithExtra tests for the third layer and falls back to the
 * second.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace InAppPurchases
{
    public interface IPurchaseService
    {
        event Action<string> PurchaseRequested;
        PurchaseType PurchaseType { get; }
        bool CanMakePayments { get; }

        Task<bool> Initialize();
        Task<bool> IsAvailable(string productName);
        Task<bool> IsUnfulfilled(string productName);
        Task OpenPaymentSettings();
    }

    public interface IPurchaseService<TPurchase> : IPurchaseService
        where TPurchase : Purchase
    {
        event Action<TPurchase> PurchaseRestored;

        Task<TPurchase> Purchase(string productName);

        Task<bool> Fulfill(TPurchase purchase);

        /// <summary>
        /// SkuType.Undefined is the default filter value when no type is given.
        /// </summary>
        Task<List<TPurchase>> GetPurchases(SkuType skuType = SkuType.Undefined);
    }

    public interface IPurchaseService<TPurchase, in TExtra> : IPurchaseService<TPurchase>
        where TPurchase : Purchase
    {
        Task<TPurchase> Purchase(string productName, TExtra extra);
    }
}
