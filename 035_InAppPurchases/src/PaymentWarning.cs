/*
 * Warning codes stored on a payment, apart from its error, covering fulfillment failures, failed
 * fulfillment checks, unfulfilled and already provided products.
 */
namespace InAppPurchases
{
    public enum PaymentWarning
    {
        None = 0,
        
        FulfillFailed                    = 1,
        FulfillFailedWithException       = 2,
        CheckIsFullfilledError           = 3,

        ProductIsUnfulfilled             = 4,
        AlreadyProvided                  = 5,
    }
}
