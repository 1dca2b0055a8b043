/*
 * Wraps the transactions API with small retry rules shared by the purchase flow. Creation retries
 * once on PurchaseUnavailable, and status reads repeat with growing delays while the transaction
 * is InProcess. Cancel and acknowledge pass straight to the API. RetryDelay sets the base wait for
 * every retry, and SkipRetryOnRecoverableStatuses turns off the single create and update retries,
 * though not the polling.
 */
using InAppPurchases;
using Melretix.PaymentFlow.Models;
using Melretix.Payments;
using Melretix.Payments.Models.Transactions;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Melretix.PaymentFlow
{
    public abstract class TransactionsFacadeBase : ITransactionsFacade
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(TransactionsFacadeBase));

        private readonly ITransactionsApiService _transactionsApiService;

        protected TransactionsFacadeBase(ITransactionsApiService transactionsApiService)
        {
            _transactionsApiService = transactionsApiService;
        }

        /// <summary>
        /// The base wait in milliseconds; a subclass can override it to tune every retry and
        /// polling delay.
        /// </summary>
        protected virtual int RetryDelay => 100;

        public bool SkipRetryOnRecoverableStatuses { get; set; }

        public async Task<Transaction> CreateTransactionAsync(ProductInfo productInfo, CancellationToken token)
        {
            var transaction = await _transactionsApiService.CreateTransactionAsync(productInfo.PageAttributeId, productInfo.TransactionSourceTypeId, token).ConfigureAwait(false);
            // Only one retry is made; the second response, with or without a ticket, is returned
            // as it stands.
            if (transaction.status == TransactionStatuses.PurchaseUnavailable && !SkipRetryOnRecoverableStatuses)
            {
                Log.Info("Retrying CreateTransaction on PurchaseUnavailable status.");
                await Task.Delay(RetryDelay, token);
                transaction = await _transactionsApiService.CreateTransactionAsync(productInfo.PageAttributeId, productInfo.TransactionSourceTypeId, token);
            }
            return transaction;
        }

        public async Task<TransactionStatus> WaitForTransactionToCompleteAsync(
            long transactionTicket, CancellationToken token)
        {
            Log.Debug("WaitForTransactionToComplete : attempt 0");
            var transactionStatus = await _transactionsApiService.GetTransactionStatusAsync(transactionTicket, token).ConfigureAwait(false);

            // The first status read happens before the loop, so a transaction that is already
            // settled returns without any delay.
            var attempts = 0;
            var delay = RetryDelay;

            // The loop has no attempt limit and stops only on a status other than InProcess or on
            // cancellation.
            while (transactionStatus.status == TransactionStatuses.InProcess)
            {
                token.ThrowIfCancellationRequested();
                attempts++;
                // The wait grows with the square of the attempt number; with RetryDelay 100 the
                // waits are 100, 400 and 900 ms, or 1400 ms over three polls.
                await Task.Delay(delay * attempts * attempts, token);
                Log.Debug($"WaitForTransactionToComplete : attempt {attempts}");
                transactionStatus = await _transactionsApiService.GetTransactionStatusAsync(transactionTicket, token).ConfigureAwait(false);
            }

            return transactionStatus;
        }

        public async Task CancelTransactionAsync(long transactionTicket, CancellationToken token)
        {
            await _transactionsApiService.CancelTransactionAsync(transactionTicket, token);
        }

        public async Task AcknowledgeTransactionAsync(long transactionTicket, CancellationToken token)
        {
            await _transactionsApiService.AcknowledgeTransactionAsync(transactionTicket, token);
        }
    }
}
