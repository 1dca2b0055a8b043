/*
 * Represents an EPayments purchase carrying signed purchase data and its signature, and IsValid
 * requires both to be non-empty. They are exposed under "signedData" and "signature", which are
 * also the unique keys, so IsSame treats two EPayments purchases as the same only when data and
 * signature both match exactly.
 */
using System.Collections.Generic;
using System.Text;

namespace InAppPurchases.EPayments
{
    public class EPaymentsPurchase : Purchase
    {
        public string PurchaseData { get; set; }
        public string PurchaseSignature { get; set; }

        public override bool IsValid => !string.IsNullOrEmpty(PurchaseData) && !string.IsNullOrEmpty(PurchaseSignature);
        public override PurchaseType PurchaseType => PurchaseType.EPayments;

        public override string[] GetUniqueKeys() => new[]
        {
            "signedData",
            "signature"
        };

        public override IDictionary<string, string> GetValues() => new Dictionary<string, string>
        {
            {"signedData", PurchaseData},
            {"signature", PurchaseSignature}
        };

        /// <summary>
        /// Appends only non-empty fields after the base description, so a purchase with no data
        /// prints just the base text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(base.ToString());

            if (!string.IsNullOrEmpty(PurchaseData))
                sb.AppendFormat(", PurchaseData: {0}", PurchaseData);
            if (!string.IsNullOrEmpty(PurchaseSignature))
                sb.AppendFormat(", PurchaseSignature: {0}", PurchaseSignature);

            return sb.ToString();
        }
    }
}
