/*
 * Updates transactions for internal purchases through IInternalPurchaseApiService, while
 * TransactionsFacadeBase receives the transactions API service. The ticket used is stored on the
 * purchase. A 400 response flags the purchase as Failed, so IpsPurchaseServiceFacade stops
 * offering it for recovery.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Serialization;
using Melretix.Api.Exceptions;
using Melretix.Payments;
using Melretix.Payments.Models.Transactions;

namespace Melretix.PaymentFlow.Ips
{
    public class IpsTransactionsFacade : TransactionsFacadeBase, ITransactionsFacade<IpsPurchase>
    {
        private readonly IInternalPurchaseApiService _internalPurchaseApiService;

        /// <summary>
        /// The transactions service gets the URL derived from gatewayUrl, while the internal
        /// purchase service gets gatewayUrl unchanged.
        /// </summary>
        public IpsTransactionsFacade(string gatewayUrl, IHttpService httpService, IDtoFormatter formatter)
            : this(new TransactionsApiService(PaymentsServicesConfiguration.GetTransactionsServiceUrl(gatewayUrl),
                                              httpService, formatter), new InternalPurchaseApiService(gatewayUrl, httpService, formatter))
        { }

        /// <summary>
        /// Lets callers supply both API services directly instead of having them built from a
        /// gateway URL.
        /// </summary>
        protected IpsTransactionsFacade(ITransactionsApiService transactionsApiService,
                                        IInternalPurchaseApiService internalPurchaseApiService)
            : base(transactionsApiService)
        {
            _internalPurchaseApiService = internalPurchaseApiService;
        }

        public async Task<TransactionStatus> UpdateTransactionAsync(IpsPurchase purchase, long? transactionTicket,
                                                                    CancellationToken token)
        {
            // A ticket passed as an argument wins over the stored one. For example, a null
            // argument with a stored ticket of 7 uses 7, while both null throws before any request
            // is sent.
            if (transactionTicket == null && purchase.TransactionTicket == null)
                throw new InvalidOperationException("transactionTicket is required to update transaction as internal purchase.");
            // Storing the ticket lets a later recovery call pass null and still reach the same
            // transaction.
            purchase.TransactionTicket = transactionTicket ?? purchase.TransactionTicket;

            try
            {
                return await _internalPurchaseApiService.UpdateTransactionAsync(purchase.TransactionTicket.Value, token);
            }
            catch (ApiResponseException exception)
            {
                // Only a 400 status marks the purchase as failed; any other status leaves it
                // recoverable. The bare throw rethrows with the original stack.
                if (exception.Response.StatusCode == 400)
                    purchase.Failed = true;
                throw;
            }

        }
    }
}
