/*
 * Base for store purchases, made of shared state fields plus store-specific validity, type and
 * identity keys. Subclasses list unique keys and a key-to-value map, IsSame compares two purchases
 * by those values, and Update copies only the status across.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace InAppPurchases
{
    public abstract class Purchase
    {
        public abstract bool IsValid { get; }
        public abstract PurchaseType PurchaseType { get; }

        public string ProductName;
        public PurchaseStatus Status;
        public PurchaseError Error;
        public string ErrorDescription;
        public string UserFriendlyError;
        public SkuType SkuType;
        public bool AutoRenewableSubscription;

        public abstract string[] GetUniqueKeys();
        public abstract IDictionary<string, string> GetValues();

        /// <summary>
        /// Keys come from this purchase only, and a key missing from either map or values that
        /// differ by ordinal comparison returns false. For example, Amazon purchases with equal
        /// amazonUserId and token values return true, and an empty key list returns true.
        /// </summary>
        public virtual bool IsSame(Purchase other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            var keys = GetUniqueKeys();
            var values = GetValues();
            var otherValues = other.GetValues();
            foreach (var key in keys)
            {
                if (!values.ContainsKey(key) || !otherValues.ContainsKey(key)
                    || !string.Equals(values[key], otherValues[key]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only Status is copied and the other fields stay as they are; a null other throws
        /// NullReferenceException.
        /// </summary>
        public virtual void Update(Purchase other)
        {
            Status = other.Status;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("ProductName: {0}", ProductName);
            sb.AppendFormat(", PurchaseStatus: {0}", Status);
            // Error and its description appear only when Error is not None, so a description
            // without an error is never printed.
            if (Error != PurchaseError.None)
            {
                sb.AppendFormat(", Error: {0}", Error);
                if(!string.IsNullOrEmpty(ErrorDescription))
                    sb.AppendFormat(", ErrorDescription: \"{0}\"", ErrorDescription);
            }

            return sb.ToString();
        }
    }
}
