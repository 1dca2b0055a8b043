/*
 * Wraps a failed billing-client result in an exception whose message appends the result's text,
 * and keeps the result itself so catch blocks can read its billing result.
 */
using InAppPurchases.GooglePlay.Adapters;

namespace InAppPurchases.GooglePlay.Exceptions
{
    public class PurchaseResponseException : BillingException
    {
        public readonly BillingClientResult Result;

        public PurchaseResponseException(string message, BillingClientResult result)
            : base(
                $"{message}. BillingResult={result}")
        {
            Result = result;
        }
    }
}
