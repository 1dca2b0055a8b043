/*
 * Carries only the product name for a purchase.
 */
namespace InAppPurchases
{
    public class PurchaseParameters
    {
        public string ProductName { get; set; }
    }
}
