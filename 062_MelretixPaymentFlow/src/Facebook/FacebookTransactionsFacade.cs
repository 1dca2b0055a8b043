/*
 * Answers Facebook transaction updates locally without calling the transactions service; the
 * remaining transaction operations come from TransactionsFacadeBase.
 */
namespace Melretix.PaymentFlow.Facebook
{
    using System.Threading;
    using System.Threading.Tasks;
    using InAppPurchases.Facebook;
    using Melretix.Payments;
    using Melretix.Payments.Models.Transactions;

    internal class FacebookTransactionsFacade : TransactionsFacadeBase, ITransactionsFacade<FacebookPurchase>
    {
        private readonly FacebookPurchaseServiceFacade _facade;

        public FacebookTransactionsFacade(ITransactionsApiService transactionsApiService, FacebookPurchaseServiceFacade facade) : base(transactionsApiService)
        {
            _facade = facade;
        }

        /// <summary>
        /// Always returns an already completed IN_PROCESS status. When no ticket is passed, the
        /// ticket comes from the request info the purchase facade stored for this purchase.
        /// </summary>
        public Task<TransactionStatus> UpdateTransactionAsync(FacebookPurchase purchase, long? transactionTicket, CancellationToken token)
        {
            //Ignore transaction status for Facebook. Once purchase handler got true, app should send update request.
            return Task.FromResult(new TransactionStatus
            {
                status = "IN_PROCESS",
                transactionInfo = new TransactionInfo
                {
                    transactionTicket = transactionTicket ?? _facade.GetRequestInfoForPurchase(purchase).TransactionTicket
                }
            });
        }
    }
}
