/*
 * Purchase record for this payment provider. It holds the transaction fields copied from SDK
 * results, and it exposes the signed purchase JSON and its signature as the key/value pairs
 * returned by GetValues. IsValid requires both of those strings to be non-empty.
 */
using System.Collections.Generic;
using System.Text;

namespace InAppPurchases.EPayments
{
    public class EPaymentsUnifiedPurchase : Purchase
    {
        public override PurchaseType PurchaseType => PurchaseType.EPayments;

        public string OrderId { get; set; }

        public string DeveloperPayload { get; set; }
         
        public string PurchaseToken { get; set; }

        public bool Acknowledged { get; set; }

        public string PurchaseData { get; set; }

        public string PurchaseSignature { get; set; }

        public string AppTxnId { get; set; } 

        public override bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(PurchaseData) && !string.IsNullOrEmpty(PurchaseSignature);
            }
        }

        /// <summary>
        /// These key names match the keys used in GetValues, so each unique key can be looked up in
        /// that dictionary.
        /// </summary>
        public override string[] GetUniqueKeys()
        {
            return new string[] {"signedData", "signature"};
        }

        public override IDictionary<string, string> GetValues()
        {
            return new Dictionary<string, string>
            {
                {"signedData", PurchaseData},
                {"signature", PurchaseSignature}
            };
        }

        /// <summary>
        /// Appends the purchase data and signature to the base text only when they are non-empty.
        /// </summary>
        public override string ToString()
        {
            var value = new StringBuilder();
            value.Append(base.ToString());
            AppendIfNotNull(value, ", PurchaseData: {0}", PurchaseData);
            AppendIfNotNull(value, ", PurchaseSignature: {0}", PurchaseSignature);
            return value.ToString();
        }

        /// <summary>
        /// Skips empty strings as well as nulls, because the check is IsNullOrEmpty.
        /// </summary>
        private static void AppendIfNotNull(StringBuilder builder, string stringWithFormat, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                builder.AppendFormat(stringWithFormat, value);
            }
        }
    }
}
