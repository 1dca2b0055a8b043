/*
 * Lowercase status strings compared against a purchase result's status, matched exactly.
 */
namespace Telrania.Purchases.Facebook.Models {
    public static class FBPurchaseStatus {
        public const string Initiated = "initiated";
        public const string Completed = "completed"; 
        public const string Failed = "failed";
    }
}
