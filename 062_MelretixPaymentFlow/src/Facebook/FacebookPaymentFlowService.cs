/*
 * Wires a Facebook-specific payment flow. The public constructor builds a
 * FacebookPurchaseServiceFacade and a TransactionsApiService aimed at the transactions URL derived
 * from gatewayUrl, then chains to the private constructor.
 */
using InAppPurchases.Facebook;
using Telrania.Http;
using Telrania.Serialization;
using Melretix.Payments;

namespace Melretix.PaymentFlow.Facebook
{
    public class FacebookPaymentFlowService : PaymentFlowService<FacebookPurchase>
    {
        public FacebookPaymentFlowService(string gatewayUrl, IHttpService httpService, IDtoFormatter formatter,
                                          IFacebookPurchaseService facebookPurchaseService,
                                          IFacebookProductProvider facebookProductProvider)
            : this(new FacebookPurchaseServiceFacade(gatewayUrl, facebookPurchaseService, facebookProductProvider),
                    new TransactionsApiService(PaymentsServicesConfiguration.GetTransactionsServiceUrl(gatewayUrl),
                                                httpService, formatter))
        {
        }

        /// <summary>
        /// This exists so one facade instance is both the base class's purchase service and the
        /// facade passed into FacebookTransactionsFacade; building them separately would give the
        /// transactions side a different facade.
        /// </summary>
        private FacebookPaymentFlowService(FacebookPurchaseServiceFacade purchaseServiceFacade,
                                           ITransactionsApiService transactionsApiService)
            : base(purchaseServiceFacade, new FacebookTransactionsFacade(transactionsApiService, purchaseServiceFacade))
        {
        }
    }
}
