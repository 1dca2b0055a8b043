/*
 * Transactions facade for EPayments purchases: the base class talks to the transactions service at
 * a URL derived from the gateway, and this subclass only supplies the update payload built from a
 * purchase.
 */
namespace Melretix.PaymentFlow.EPayments
{
    using InAppPurchases.EPayments;
    using Telrania.Http;
    using Telrania.Serialization;
    using Melretix.Payments;
    using Melretix.Payments.EPayments;
    using Melretix.Payments.Models.Transactions;

    public class EPaymentsTransactionsFacade : TransactionsFacade<EPaymentsPurchase>
    {
        public EPaymentsTransactionsFacade(string gatewayUrl, IHttpService httpService, IDtoFormatter formatter) : base(new TransactionsApiService(PaymentsServicesConfiguration.GetTransactionsServiceUrl(gatewayUrl), httpService, formatter), new EPaymentsApiService(gatewayUrl, httpService, formatter))
        {
        }

        protected override UpdateTransactionParameters GetUpdateTransactionParameters(EPaymentsPurchase purchase, long? transactionTicket)
        {
            var updateTransactionParams = new PrasPaymentUpdateTransactionParameters
            {
                Signature = purchase.PurchaseSignature,
                SignedData = purchase.PurchaseData,
            };

            updateTransactionParams.TransactionTicket = transactionTicket;
            updateTransactionParams.PaymentMethod = PaymentMethod.Pras;
            // A missing ticket marks a recovery update: ticket 42 gives Recovery false, while no
            // ticket gives Recovery true with TransactionTicket null.
            updateTransactionParams.Recovery = !transactionTicket.HasValue;

            return updateTransactionParams;
        }
    }
}
