/*
 * Describes one purchase: account identifiers, the original JSON and its signature, the product
 * ids bought, state, token, acknowledgement flag and order id.
 */
namespace Telrania.Purchases.GooglePlay.Models
{
    public class Purchase
    {
        /// <summary>
        /// Zero is UnspecifiedState, so a newly created Purchase counts as neither purchased nor
        /// pending.
        /// </summary>
        public enum PurchaseState
        {
            UnspecifiedState = 0,
            Purchased = 1,
            Pending = 2
        }

        public AccountIdentifiers AccountIdentifiers { get; set; }
        public string OriginalJson { get; set; }
        public string[] Products { get; set; }
        public PurchaseState State { get; set; }
        public string PurchaseToken { get; set; }
        public string Signature { get; set; }
        public bool IsAcknowledged { get; set; }
        public string OrderId { get; set; }
    }
}
