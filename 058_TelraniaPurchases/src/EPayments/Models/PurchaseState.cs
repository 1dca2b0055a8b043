// ReSharper disable InconsistentNaming

namespace Telrania.Purchases.EPayments.Models {
    // Google https://developer.android.com/reference/com/android/billingclient/api/Purchase.PurchaseState
    public enum PurchaseState {
        /// <summary>
        /// Values are fixed and skip 1 to 3; a cast integer outside these stays unnamed.
        /// </summary>
        Purchase = 0,
        Declined = 4,
        Failed = 5,
        Error = 6,
    }
}
