/*
 * Wraps a billing result, plus a purchase list in the subclass, with helpers for checking success
 * or user cancellation and for compact log text.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Extension;

namespace InAppPurchases.GooglePlay
{
    using Purchase = global::Android.BillingClient.Api.Purchase;

    public abstract class BillingClientResultBase
    {
        public readonly BillingResult BillingResult;

        protected BillingClientResultBase(BillingResult billingResult)
        {
            BillingResult = billingResult;
        }

        public bool IsOk()
        {
            return BillingResult.IsOk();
        }

        public bool IsUserCancelled()
        {
            return BillingResult.IsUserCanceled();
        }

        public override string ToString()
        {
            return BillingResult.ToDebugString();
        }
    }

    public class BillingClientResult : BillingClientResultBase
    {
        [NotNull] public readonly IList<Purchase> PurchaseList;

        public BillingClientResult(BillingResult billingResult, IList<Purchase> purchaseList) : base(billingResult)
        {
            // A null list is replaced by an empty one, so PurchaseList is never null and callers
            // can count it without checks.
            PurchaseList = purchaseList ?? new List<Purchase>();
        }

        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            stringBuilder.Append(base.ToString());
            stringBuilder.Append(", PurchaseList = [");
            // For two purchases this yields "<debug string>, PurchaseList = [a,b]", with one id
            // per purchase.
            for (int i = 0, count = PurchaseList.Count; i < count; i++)
            {
                // Takes the first product id, falling back to the first sku; if both are missing,
                // nothing is appended for that entry.
                stringBuilder.Append(PurchaseList[i].Products?.FirstOrDefault() ?? PurchaseList[i].Skus?.FirstOrDefault());
                // Commas go between entries only, never after the last one.
                if (i != count - 1)
                {
                    stringBuilder.Append(",");
                }
            }
            stringBuilder.Append("]");

            return stringBuilder.ToString();
        }
    }
}
