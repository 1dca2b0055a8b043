/*
 * Facebook purchase holding the payment, subscription and request ids as public fields.
 */
using System.Collections.Generic;

namespace InAppPurchases.Facebook
{
    public class FacebookPurchase : Purchase
    {
        public string PaymentId;
        public string SubscriptionId;
        public string RequestId;

        public override bool IsValid { get { return true; } }
        public override PurchaseType PurchaseType { get { return PurchaseType.Facebook; } }

        /// <summary>
        /// With no unique keys, the loop in IsSame never runs, so any two non-null Facebook
        /// purchases count as the same, and IsValid is always true.
        /// </summary>
        public override string[] GetUniqueKeys() => new string[0];
        public override IDictionary<string, string> GetValues() => new Dictionary<string, string>();
    }
}
