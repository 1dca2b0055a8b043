/*
 * Verifies a payment asynchronously; the task carries no result, and the payment's settable
 * VerifyStatus is where one can be recorded.
 */
using System.Threading.Tasks;

namespace InAppPurchases
{
    public interface IPaymentVerifier<TPurchase, TExtra>
        where TExtra : class, new()
        where TPurchase : Purchase
    {
        Task Verify(Payment<TPurchase, TExtra> payment);
    }
}
