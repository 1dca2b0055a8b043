/*
 * Holds the state of one purchase attempt: the product, the caller's extra data, the
 * store-specific purchase once there is one, and the verification, error and warning results. The
 * typed Purchase field is exposed through the interface as the base Purchase type. Derived values
 * such as PurchaseType and the validation values fall back to defaults while it is null. ToString
 * builds a one-line description for logs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace InAppPurchases
{
    public class Payment<TPurchase, TExtra> : IPayment<TExtra>
        where TPurchase : Purchase
        where TExtra : class, new()
    {
        public string PaymentId;
        public TPurchase Purchase;
        public long PurchaseTimestamp;
        public bool IsRecovery;

        public Payment(string productName, TExtra extra)
        {
            // The "N" format gives 32 hex digits without hyphens, so each payment gets its own
            // identifier.
            PaymentId = Guid.NewGuid().ToString("N");
            ProductName = productName;
            Extra = extra;
        }

        public string ProductName { get; set; }
        Purchase IPayment<TExtra>.Purchase => Purchase;
        /// <summary>
        /// Unknown until a purchase is attached.
        /// </summary>
        public PurchaseType PurchaseType => Purchase?.PurchaseType ?? PurchaseType.Unknown;
        public TExtra Extra { get; set; }
        public VerifyStatus VerifyStatus { get; set; }
        public PaymentError Error { get; set; }
        public string ErrorDescription { get; set; }
        public PaymentWarning Warning { get; set; }
        public string WarningDescription { get; set; }

        public IDictionary<string, string> GetValidationValues()
        {
            // A new empty dictionary is returned when there is no purchase, so callers can read
            // the result before one is attached.
            return Purchase == null
                ? new Dictionary<string, string>()
                : Purchase.GetValues();
        }

        public override string ToString()
        {
            var result = new StringBuilder();

            result.AppendFormat("ProductName: {0}", ProductName);
            result.AppendFormat(", VerifyStatus: {0}", VerifyStatus);
            result.Append(", Extra: [");
            result.Append(Extra);
            result.Append("]");
            result.Append(", Purchase: [");

            if (Purchase != null)
            {
                result.Append(Purchase);
            }
            else
            {
                result.Append("(null)");
            }

            result.Append("]");


            // The error and warning parts are added only when not None, and each description only
            // when it is non-empty. For example, an Error with an empty ErrorDescription adds just
            // ", Error: <value>".
            if (Error != PaymentError.None)
            {
                result.AppendFormat(", Error: {0}", Error);
                if (!string.IsNullOrEmpty(ErrorDescription))
                {
                    result.AppendFormat(", ErrorDescription: \"{0}\"", ErrorDescription);
                }
            }

            if (Warning != PaymentWarning.None)
            {
                result.AppendFormat(", Warning: {0}", Warning);
                if (!string.IsNullOrEmpty(WarningDescription))
                {
                    result.AppendFormat(", WarningDescription: \"{0}\"", WarningDescription);
                }
            }

            return result.ToString();

        }
    }
}
