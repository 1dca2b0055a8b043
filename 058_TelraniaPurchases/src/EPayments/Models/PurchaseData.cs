/*
 * Describes one purchase record: ids, package name, token, state, payload, app fields, and the
 * acknowledged and recurring flags, with the original JSON kept alongside.
 */
using System;
namespace Telrania.Purchases.EPayments.Models
{
    public class PurchaseData
    {
        public string OriginalJson { get; set; }
        public string OrderId { get; set; }
        public string PackageName { get; set; }
        public string ProductId { get; set; }
        public long PurchaseTime { get; set; }
        /// <summary>
        /// Reads PurchaseTime as Unix milliseconds, so 0 maps to the Unix epoch and 60000 maps to
        /// one minute after it.
        /// </summary>
        public DateTimeOffset PurchaseDateTimeOffset
            => DateTimeOffset.FromUnixTimeMilliseconds(PurchaseTime);
        public PurchaseState PurchaseState { get; set; }
        public string DeveloperPayload { get; set; }
        public string PurchaseToken { get; set; }
        public string AppUid { get; set; }
        public string AppTxnId { get; set; }
        public bool Acknowledged { get; set; }
        public bool Recurring { get; set; }
    }
}
