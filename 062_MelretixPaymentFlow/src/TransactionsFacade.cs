/*
 * Adds the purchase-update step to the shared transaction calls. A subclass builds the update
 * parameters from the store purchase and an optional ticket, and the update is sent once more
 * after RetryDelay when the server answers Pending, unless SkipRetryOnRecoverableStatuses is set.
 */
using InAppPurchases;
using Melretix.Payments;
using Melretix.Payments.Models.Transactions;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Melretix.PaymentFlow
{
    public abstract class TransactionsFacade<TPurchase> : TransactionsFacadeBase, ITransactionsFacade<TPurchase> where TPurchase : Purchase
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(TransactionsFacade<TPurchase>));

        private readonly IUpdateTransactionApiService _updateTransactionApiService;

        protected TransactionsFacade(
            ITransactionsApiService transactionsApiService, IUpdateTransactionApiService updateTransactionApiService) : base(transactionsApiService)
        {
            _updateTransactionApiService = updateTransactionApiService;
        }

        public async Task<TransactionStatus> UpdateTransactionAsync(TPurchase purchase, long? transactionTicket, CancellationToken token)
        {
            var updateParameters = GetUpdateTransactionParameters(purchase, transactionTicket);
            // The retry reuses the same parameters, so both requests describe the same purchase
            // and ticket.
            var updateStatus = await _updateTransactionApiService.UpdateTransactionAsync(updateParameters, token);
            // At most one retry is made; a second Pending answer is returned to the caller as it
            // stands.
            if (updateStatus.status == TransactionStatuses.Pending && !SkipRetryOnRecoverableStatuses)
            {
                Log.Info("Retrying UpdateTransaction on Pending status.");
                await Task.Delay(RetryDelay, token);
                updateStatus = await _updateTransactionApiService.UpdateTransactionAsync(updateParameters, token);
            }
            return updateStatus;
        }

        /// <summary>
        /// transactionTicket is null when PaymentFlowService recovers a purchase, so
        /// implementations must build parameters without one.
        /// </summary>
        protected abstract UpdateTransactionParameters GetUpdateTransactionParameters(TPurchase purchase, long? transactionTicket);
    }
}
