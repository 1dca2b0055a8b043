/*
 * Adds the purchase data and its signature string to the common response.
 */
namespace Telrania.Purchases.EPayments.Models
{
    public class StartPurchaseResponse: CommonResponse
    {
        public PurchaseData PurchaseData { get; set; }
        public string PurchaseDataSignature { get; set; }
    }
}
