/*
 * Wires the generic payment flow to the EPayments (Pras) backend. CreateService builds a purchase
 * facade that refreshes authorization before each purchase-service call and a transactions facade
 * for transaction updates, then hands both to the base PaymentFlowService, which drives the flow.
 */
namespace Melretix.PaymentFlow.EPayments
{
    using System;
    using System.Threading.Tasks;
    using InAppPurchases.EPayments;
    using Telrania.Http;
    using Telrania.Serialization;
    using Melretix.Payments.EPayments;

    public class EPaymentsPaymentFlowService<TEPaymentsPurchase> : PaymentFlowService<TEPaymentsPurchase> where TEPaymentsPurchase : EPaymentsPurchase
    {
        /// <summary>
        /// All collaborators share the same gateway URL, HTTP service and formatter, but each
        /// facade gets its own EPaymentsApiService, and only the purchase facade receives the
        /// session token function.
        /// </summary>
        public static EPaymentsPaymentFlowService<TEPaymentsPurchase> CreateService(
            IEPaymentsPurchaseService<TEPaymentsPurchase> purchaseService, string gatewayUrl, IHttpService httpService, IDtoFormatter formatter, Func<Task<string>> getSessionTokenFunc)
        {
            return new EPaymentsPaymentFlowService<TEPaymentsPurchase>
                (
                    new EPaymentsPurchaseServiceFacade<TEPaymentsPurchase>(
                        purchaseService, getSessionTokenFunc, new EPaymentsApiService(gatewayUrl, httpService, formatter)),
                    new EPaymentsTransactionsFacade(gatewayUrl, httpService, formatter)
                );
        }

        public EPaymentsPaymentFlowService(
            IPurchaseServiceFacade<TEPaymentsPurchase> purchaseServiceFacade, ITransactionsFacade<EPaymentsPurchase> transactionsFacade) : base(purchaseServiceFacade, transactionsFacade)
        {
        }
    }
}
