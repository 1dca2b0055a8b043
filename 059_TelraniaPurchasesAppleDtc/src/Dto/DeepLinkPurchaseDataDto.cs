/*
 * JSON payload in the purchaseData query parameter of a code-0 return deep link; ParseDeepLinkData
 * copies each property into a PurchaseData, casting purchaseState to PurchaseState.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class DeepLinkPurchaseDataDto
    {
        public string orderId { get; set; }
        public string packageName { get; set; }
        public string productId { get; set; }
        public long purchaseTime { get; set; }
        public int purchaseState { get; set; }
        public string developerPayload { get; set; }
        public string purchaseToken { get; set; }
        public string appUid { get; set; }
        public string appTxnId { get; set; }
        public bool acknowledged { get; set; }
        public bool recurring { get; set; }
    }
}
