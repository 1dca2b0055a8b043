/*
 * Payment flow exception that keeps the affected mobile product name alongside the message.
 */
namespace Melretix.PaymentFlow.Exceptions
{
    public class InvalidProductException : PaymentFlowException
    {
        public string MobileProductName { get; }

        public InvalidProductException(string message, string productName) : base(message)
        {
            MobileProductName = productName;
        }
    }
}
