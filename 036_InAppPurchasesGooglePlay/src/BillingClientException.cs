namespace InAppPurchases.GooglePlay
{
    /// <summary>
    /// Thrown when the connection to the billing service cannot be set up.
    /// </summary>
    public class BillingClientException : BillingException
    {
        public BillingClientException(string message) : base(message)
        {
        }
    }
}
