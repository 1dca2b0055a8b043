using System;

namespace InAppPurchases.GooglePlay
{
    /// <summary>
    /// Base of the Google Play billing errors: a request to the billing service that failed.
    /// </summary>
    public class BillingException : Exception
    {
        public BillingException(string message) : base(message)
        {
        }

        public BillingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
