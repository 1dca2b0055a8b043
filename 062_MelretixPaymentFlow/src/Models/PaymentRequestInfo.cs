/*
 * Carries the product being bought together with its server transaction ticket.
 */
namespace Melretix.PaymentFlow.Models
{
    public class PaymentRequestInfo
    {
        public ProductInfo ProductInfo { get; set; }

        public long TransactionTicket { get; set; }
    }
}
