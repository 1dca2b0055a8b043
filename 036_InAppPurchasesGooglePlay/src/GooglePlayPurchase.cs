/*
 * Holds the order id, token, signed JSON and signature of a store purchase and hands the signed
 * JSON and signature to the Purchase base under the keys signedData and signature.
 */
using System.Collections.Generic;
using System.Text;

namespace InAppPurchases.GooglePlay
{
    /// <summary>
    /// Can only be constructed inside this assembly. PurchaseType reports the Google Play store,
    /// whatever product was bought.
    /// </summary>
    public class GooglePlayPurchase : Purchase
    {
        public string OrderId;
        public string PurchaseOriginalJson;
        public string PurchaseSignature;
        public string PurchaseToken;
        public string ObfuscatedUserId;

        internal GooglePlayPurchase()
        {
        }

        public override PurchaseType PurchaseType => PurchaseType.GooglePlay;

        public override bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(PurchaseOriginalJson) && !string.IsNullOrEmpty(PurchaseSignature) &&
                       !string.IsNullOrEmpty(PurchaseToken);
            }
        }

        /// <summary>
        /// These names match the keys that GetValues fills, so both lists must change together.
        /// </summary>
        public override string[] GetUniqueKeys()
        {
            return new[] { "signedData", "signature" };
        }

        public override IDictionary<string, string> GetValues()
        {
            return new Dictionary<string, string>
            {
                { "signedData", PurchaseOriginalJson },
                { "signature", PurchaseSignature }
            };
        }

        /// <summary>
        /// Appends the JSON and signature after the base text, each only when it is non-empty.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(base.ToString());
            if (!string.IsNullOrEmpty(PurchaseOriginalJson))
            {
                builder.AppendFormat(", PurchaseOriginalJson: {0}", PurchaseOriginalJson);
            }

            if (!string.IsNullOrEmpty(PurchaseSignature))
            {
                builder.AppendFormat(", PurchaseSignature: {0}", PurchaseSignature);
            }

            return builder.ToString();
        }
    }
}
