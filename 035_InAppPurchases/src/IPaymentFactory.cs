/*
 * Creates a payment either from a product name and extra data, or from a product name and an
 * existing purchase.
 */
namespace InAppPurchases
{
    public interface IPaymentFactory<TPurchase, TExtra>
        where TExtra : class, new()
        where TPurchase : Purchase
    {
        Payment<TPurchase, TExtra> Create(string productName, TExtra extra);
        Payment<TPurchase, TExtra> Create(string productName, TPurchase purchase);
    }
}
