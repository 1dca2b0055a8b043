/*
 * Stores payments through add, update and remove, and GetAll returns every stored payment as an
 * array.
 */
namespace InAppPurchases
{
    public interface IPaymentStorage<TPurchase, TExtra>
        where TExtra : class, new()
        where TPurchase : Purchase
    {
        void Add(Payment<TPurchase, TExtra> payment);
        void Update(Payment<TPurchase, TExtra> payment);
        void Remove(Payment<TPurchase, TExtra> payment);
        Payment<TPurchase, TExtra>[] GetAll();
    }
}
