/*
 * Pairs a mobile product name with its product type and has no behaviour.
 */
namespace Melretix.PaymentFlow.Models
{
    public class RecoverablePurchase
    {
        public string MobileProductName { get; set; }
        public ProductType ProductType { get; set; }
    }
}
