/*
 * Verification state of a payment, where NotVerified is zero and so the default for an unset
 * field.
 */
namespace InAppPurchases
{
    public enum VerifyStatus
    {
        NotVerified = 0,
        NeedRetry = 1,
        Verified = 2,
        Unrecoverable = 3
    }
}
