/*
 * Identifies the store or channel behind a purchase; each Purchase subclass returns one value,
 * such as Amazon or EPayments, and Unknown is zero, the default for an unset field.
 */
namespace InAppPurchases
{
    public enum PurchaseType
    {
        Unknown = 0,
        
        //GP
        GooglePlay  = 1,
        OpenIab     = 2,
        Pras        = 3,
        
        Amazon      = 4,
        Braintree   = 5,
        
        //AS
        Apple       = 6,
        WindowsPhone8   = 7,
        UniversalWindowsPlatform   = 8,

        DotCom      = 9,
        Facebook    = 10,
        EPayments   = 11,

        // Internal purchases, paid inside the product itself
        Product     = 12,
    }
}
