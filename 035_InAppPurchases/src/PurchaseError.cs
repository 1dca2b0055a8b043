using System;

namespace InAppPurchases
{
    /// <summary>
    /// Contains purchase error values
    /// </summary>
    public enum PurchaseError
    {
        /// <summary>
        /// Numbers are explicit and grouped by store; keep existing values when adding new ones.
        /// </summary>
        None = 0,

        ProductIsUnfulfilled = 1,
        ProductIsNotAvalable = 2,

        PaymentsRestricted = 3,

        //Google play purchase errors
        GooglePlayStoreOutdated = 4,
        GooglePlayStoreError = 5,
        /// <summary>
        /// Kept so that stored or reported numbers still map to the same names.
        /// </summary>
        [Obsolete("This value in not used.")]
        GooglePlayPurchasePending = 6,

        //App store purchase errors
        AppStoreProductRequestError = 7,
        [Obsolete("This value in not used.")]
        AppStorePurchasePending = 8,
        AppStorePurchaseError = 9,
        AppStoreTermsAndConditionsError = 10,
        AppStorePurchaseUnknownError = 11,

        //Amazon store purchase errors
        AmazonStorePurchaseFailed = 12,
        AmazonStorePurchaseInvalidSku = 13,
        AmazonStorePurchaseNotSupported = 14,

        //Braintree purchase errors
        BraintreeInvalidClientToken = 15,

        //Custom Store
        CustomStoreError = 16,

        //Pras store errors
        PrasStoreOutdated = 17,
        PrasStoreError = 18,
        PrasStoreDisconnected = 19,
    }
}
