/*
 * Error codes stored on a payment, where None (zero) means no error and each other code has a
 * fixed value.
 */
namespace InAppPurchases
{
    public enum PaymentError
    {
        None = 0,

        ProductIsUnfulfilled             = 1,
        PurchaseFailedWithException      = 2,
        VerifyFailedWithException        = 3,
        PurchaseServiceError             = 4,
    }
}
