namespace Telrania.Purchases.IosStoreKit.Models
{
    /// <summary>
    /// StoreKit error codes of the SKErrorDomain, with the numbers the platform reports them under.
    /// </summary>
    public enum SkErrorCode : long
    {
        Unknown = 0,
        ClientInvalid = 1,
        PaymentCancelled = 2,
        PaymentInvalid = 3,
        PaymentNotAllowed = 4,
        StoreProductNotAvailable = 5
    }
}
