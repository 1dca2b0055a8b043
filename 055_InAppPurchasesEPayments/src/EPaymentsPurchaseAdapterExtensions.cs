/*
 * Extension helpers that copy SDK purchase results into EPaymentsUnifiedPurchase objects.
 * EPaymentsPurchaseService calls FillPurchaseData when the SDK reports success and FillErrorStatus
 * otherwise. ToStatus turns SDK response codes into the shared PurchaseStatus values.
 */
using Telrania.Purchases.EPayments.Models;

namespace InAppPurchases.EPayments
{
    internal static class EPaymentsPurchaseAdapterExtensions
    {
        /// <summary>
        /// Status is always set to Purchased here, and ProductName is overwritten with the product
        /// id from purchaseData, so a name set beforehand does not survive.
        /// </summary>
        public static void FillPurchaseData(this EPaymentsUnifiedPurchase purchase, PurchaseData purchaseData, string purchaseSignature)
        {
            purchase.Status = PurchaseStatus.Purchased;
            purchase.ProductName = purchaseData.ProductId;

            purchase.PurchaseData = purchaseData.OriginalJson;
            purchase.PurchaseSignature = purchaseSignature;

            purchase.PurchaseToken = purchaseData.PurchaseToken; 
            purchase.OrderId = purchaseData.OrderId;
            purchase.DeveloperPayload = purchaseData.DeveloperPayload;
            // Recurring purchases become Subscription, and everything else becomes InApp.
            purchase.SkuType = purchaseData.Recurring ? SkuType.Subscription : SkuType.InApp; 
            purchase.PurchaseToken = purchaseData.PurchaseToken; 
            purchase.Acknowledged = purchaseData.Acknowledged;
            purchase.AppTxnId = purchaseData.AppTxnId;
        }

        /// <summary>
        /// The SDK error message goes into both the user-facing and the diagnostic field; the
        /// status comes from ToStatus, so a non-OK code that is not listed there becomes Failed.
        /// </summary>
        public static void FillErrorStatus(this EPaymentsUnifiedPurchase purchase, CommonResponse response)
        {
             purchase.Status = ToStatus(response.ResponseCode);
             purchase.UserFriendlyError = response.ErrorMessage;
             purchase.ErrorDescription = response.ErrorMessage;
        }

        /// <summary>
        /// Builds a new instance from the properties listed below; any property not listed, such as
        /// ErrorDescription, keeps its default value in the copy.
        /// </summary>
        public static EPaymentsUnifiedPurchase Clone(this EPaymentsUnifiedPurchase purchase)
        {
            return new EPaymentsUnifiedPurchase
            {
                ProductName = purchase.ProductName,
                PurchaseData = purchase.PurchaseData,
                PurchaseSignature = purchase.PurchaseSignature,
                OrderId = purchase.OrderId,
                DeveloperPayload = purchase.DeveloperPayload,
                SkuType = purchase.SkuType,
                PurchaseToken = purchase.PurchaseToken,
                Acknowledged = purchase.Acknowledged,
                Status = purchase.Status,
                Error = purchase.Error,
                UserFriendlyError = purchase.UserFriendlyError,
                AppTxnId = purchase.AppTxnId
            };
        }

        /// <summary>
        /// Maps only OK, user-canceled and already-owned codes to their own statuses; every other
        /// code, including codes added to the SDK later, falls to Failed.
        /// </summary>
        private static PurchaseStatus ToStatus(ResponseCode purchaseResponseCode)
        {
            switch (purchaseResponseCode)
            {
                case ResponseCode.RESULT_OK:
                    return PurchaseStatus.Purchased;
                case ResponseCode.RESULT_USER_CANCELED:
                    return PurchaseStatus.UserCanceled;
                case ResponseCode.RESULT_ITEM_ALREADY_OWNED:
                    return PurchaseStatus.ItemAlreadyOwned;
                default:
                    return PurchaseStatus.Failed;
            }
        }
    }
}
