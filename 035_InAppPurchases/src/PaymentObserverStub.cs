/*
 * An observer whose two callbacks do nothing, so payment progress and results passed to it are
 * ignored.
 */
namespace InAppPurchases
{
    public class PaymentObserverStub<TPurchase, TExtra> : IPaymentObserver<TPurchase, TExtra>
        where TPurchase : Purchase
        where TExtra : class, new()
    {
        public void OnPaymentInProcess(Payment<TPurchase, TExtra> payment)
        {
        }

        public void OnPaymentResult(Payment<TPurchase, TExtra> payment)
        {
        }
    }
}
