/*
 * Classifies an NsError by first checking its domain against SKErrorDomain and only then reading
 * its numeric code as an SkErrorCode.
 */
using System;

namespace Telrania.Purchases.IosStoreKit.Models
{
    public static class NsErrorExtension
    {
        public const string SkErrorDomain = "SKErrorDomain";

        /// <summary>
        /// Ignores case, and a null domain counts as not matching.
        /// </summary>
        public static bool IsFromSkErrorDomain(this NsError nsError)
        {
            return nsError.Domain?.Equals(SkErrorDomain, StringComparison.InvariantCultureIgnoreCase) ?? false;
        }

        public static bool IsPaymentCancelledError(this NsError nsError)
        {
            return nsError.IsFromSkErrorDomain() && nsError.Code == (long)SkErrorCode.PaymentCancelled;
        }

        /// <summary>
        /// Returns null for any other domain; a code with no SkErrorCode member prints as its
        /// number, such as "42".
        /// </summary>
        public static string GetSkErrorCodeName(this NsError nsError)
        {
            if (!nsError.IsFromSkErrorDomain())
                return null;

            return ((SkErrorCode)nsError.Code).ToString();
        }
    }
}
