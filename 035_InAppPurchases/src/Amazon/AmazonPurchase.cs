/*
 * Represents an Amazon store purchase identified by a user id and a receipt id, and IsValid
 * requires both to be non-empty. GetUniqueKeys and GetValues expose them under "amazonUserId" and
 * "token", so the base IsSame matches two Amazon purchases only when both values are equal.
 */
using System.Collections.Generic;
using System.Text;

namespace InAppPurchases.Amazon
{
    public class AmazonPurchase : Purchase
    {
        public string AmazonUserId { get; set; }
        public string ReceiptId { get; set; }

        public override PurchaseType PurchaseType => PurchaseType.Amazon;
        public override bool IsValid => !string.IsNullOrEmpty(AmazonUserId) && !string.IsNullOrEmpty(ReceiptId);

        public override string[] GetUniqueKeys() => new[]
        {
            "amazonUserId",
            "token"
        };

        /// <summary>
        /// The receipt id is published under "token" to match the second unique key; renaming
        /// either side makes IsSame return false for every pair.
        /// </summary>
        public override IDictionary<string, string> GetValues() => new Dictionary<string, string>
        {
            {"amazonUserId", AmazonUserId},
            {"token", ReceiptId}
        };

        /// <summary>
        /// Only non-empty fields are appended after the base text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(base.ToString());

            if (!string.IsNullOrEmpty(AmazonUserId))
                sb.AppendFormat(", AmazonUserId: {0}", AmazonUserId);
            if (!string.IsNullOrEmpty(ReceiptId))
                sb.AppendFormat(", ReceiptId: {0}", ReceiptId);

            return sb.ToString();
        }
    }
}
