/*
 * Maps the numeric codes of Facebook payment request errors to names, so a code read from a
 * response can be compared with a member. An integer that is not listed still casts to this enum
 * but matches no member, so a switch over it needs a default case.
 */
namespace Telrania.Purchases.Facebook.Models {
    /// <summary>
    /// https://developers.facebook.com/docs/payments/request-errors/#payment-error
    /// </summary>
    public enum FBPurchaseErrorCode {
        Unknown = 1383001,
        InvalidOperation = 1383004,
        PermissionDenied = 1383005,
        DatabaseError = 1383006,
        InvalidApp = 1383007,
        AppNoResponse = 1383008,
        AppErrorResponse = 1383009,
        UserCanceled = 1383010,
        AppInfoFetchFailure = 1383043,
        InvalidAppInfo = 1383044,
        AppInvalidEncodedResponse = 1383045,
        AppInvalidDecodedResponse = 1383046,
        AppInvalidMethodResponse = 1383047,
        AppMissingContentResponse = 1383048,
        AppUnknownResponseError = 1383049,
        AppUserValidationFailedResponse = 1383050,
        AppInvalidItemParam = 1383051,
        FbObjFailure = 1383053,
        RateLimitExceeded = 1383068,
        InvalidPricePointId = 1383104,
        AppInvalidApi = 1383105,
        /// <summary>
        /// Codes from here on form a second, lower range; members are listed in groups, not in
        /// numeric order.
        /// </summary>
        CardAlreadyDisabled = 1353001,
        CreditCardError = 1353008,
        TradeRestriction = 1353009,
        SecurityRestriction = 1353011,
        UserDisabled = 1353013,
        PaypalError = 1353014,
        BAInvalidCredential = 1353026,
        BAOperationNotAllowed = 1353029,
        BAAppIssue = 1353030,
        TrialNotAllowed = 1353031,
        SubscriptionAlreadyExists = 1353032,
        DummyCredentialExpectedFailure = 1353033,
        PaymentCredentialDeclined = 1353048,
        /// <summary>
        /// The only negative member, outside both ranges.
        /// </summary>
        RequestAborted = -200,
    }
}
