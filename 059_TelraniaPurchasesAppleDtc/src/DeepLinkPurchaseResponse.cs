/*
 * A purchase result plus the correlation id read from the return deep link, used to match it to
 * the pending purchase.
 */
using Telrania.Purchases.EPayments.Models;

namespace Telrania.Purchases.AppleDtc
{
    public class DeepLinkPurchaseResponse : StartPurchaseResponse
    {
        public string CorrelationId { get; set; }
    }
}
