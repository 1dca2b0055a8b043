/*
 * Payment flow exception carrying only a message, with no extra data.
 */
namespace Melretix.PaymentFlow.Exceptions
{
    using InAppPurchases;

    public class PurchaseForbiddenException : PaymentFlowException
    {
        public PurchaseForbiddenException(string message) : base(message)
        {
        }
    }
}
