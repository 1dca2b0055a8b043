// ReSharper disable InconsistentNaming

namespace Telrania.Purchases.EPayments.Models {
    //https://developer.android.com/reference/com/android/billingclient/api/BillingClient.BillingResponse
    public enum ResponseCode {
        /// <summary>
        /// Negative codes are the SDK's own: an exception inside it, or a purchase replaced by a
        /// newer one before its answer came.
        /// </summary>
        SDK_CANCELED = -2,
        SDK_ERROR = -1,
        /// <summary>
        /// Numbers are fixed by the billing platform and have gaps, such as 2 and 7; new members
        /// need the exact platform value.
        /// </summary>
        RESULT_OK = 0,
        RESULT_USER_CANCELED = 1,
        // The device doesn't support in-app purchases.
        RESULT_BILLING_UNAVAILABLE = 3,
        RESULT_ITEM_UNAVAILABLE = 4,
        /**
         * The application has incorrectly attempted to use the API. This is most
         * likely due to a contract violation.
         */
        RESULT_DEVELOPER_ERROR = 5,
        RESULT_ERROR = 6,
        RESULT_ITEM_ALREADY_OWNED = 7,
        RESULT_ITEM_NOT_OWNED = 8,
        RESULT_USER_TIMEOUT = 18,
        RESULT_MAINTENANCE_MODE = 20,
        RESULT_SERVICE_UNAVAILABLE = 21,
        RESULT_USER_BLOCKED = 22,
        /// <summary>
        /// Pending is not a failure; the purchase may still complete later.
        /// </summary>
        RESULT_PENDING = 24,
        RESULT_WIDGET_LOADING_ERROR = 25
    }
}
