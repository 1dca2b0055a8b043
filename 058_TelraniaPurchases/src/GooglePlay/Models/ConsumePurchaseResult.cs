/*
 * Adds a purchase token to the billing result's code and message.
 */
namespace Telrania.Purchases.GooglePlay.Models
{
    public class ConsumePurchaseResult : BillingResult
    {
        public string PurchaseToken { get; set; }
    }
}
