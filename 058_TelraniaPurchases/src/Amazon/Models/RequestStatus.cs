/*
 * Gathers the known request status strings as constants and adds a string extension that tests for
 * success.
 */
using System;
namespace Telrania.Purchases.Amazon.Models
{
    public static class RequestStatus
    {
        public const string Successful = "SUCCESSFUL";
        public const string Failed = "FAILED";
        public const string NotSupported = "NOT_SUPPORTED";
        public const string InvalidSKU = "INVALID_SKU";
        public const string AlreadyPurchased = "ALREADY_PURCHASED";

        /// <summary>
        /// The comparison ignores case, so "successful" also passes, and a null status returns
        /// false.
        /// </summary>
        public static bool IsSuccessfulRequestStatus(this string status)
        {
            return Successful.Equals(status, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
