/*
 * Notified with a payment while it is in process and again when it has a result.
 */
namespace InAppPurchases
{
    public interface IPaymentObserver<TPurchase, TExtra> 
        where TExtra : class, new()
        where TPurchase : Purchase
    {
        void OnPaymentInProcess(Payment<TPurchase, TExtra> payment);
        void OnPaymentResult(Payment<TPurchase, TExtra> payment);
    }
}
