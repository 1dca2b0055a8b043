/*
 * Assembles the internal-purchase payment flow by handing a purchase facade and a transactions
 * facade to PaymentFlowService<IpsPurchase>.
 */
using InAppPurchases;
using Telrania.Http;
using Telrania.Serialization;
using Melretix.Payments;
using Melretix.Payments.Models.Transactions;

namespace Melretix.PaymentFlow.Ips
{
    public class IpsPaymentFlowService : PaymentFlowService<IpsPurchase>
    {
        /// <summary>
        /// The default wiring creates two independent facades. They share no list and are linked
        /// only through the Failed flag on each IpsPurchase object.
        /// </summary>
        public IpsPaymentFlowService(string gatewayUrl, IHttpService httpService, IDtoFormatter formatter) : this(
                                          new IpsPurchaseServiceFacade(),
                                          new IpsTransactionsFacade(gatewayUrl, httpService, formatter))
        {
        }

        /// <summary>
        /// Accepts any facade implementations in place of the default ones.
        /// </summary>
        public IpsPaymentFlowService(IPurchaseServiceFacade<IpsPurchase> purchaseServiceFacade,
                                     ITransactionsFacade<IpsPurchase> transactionFacade) :
            base(purchaseServiceFacade, transactionFacade)
        {
        }
    }
}
