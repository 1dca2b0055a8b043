/*
 * Runs a store purchase end to end against a server transaction. PurchaseAsync checks that the
 * store is ready, rejects products still awaiting recovery, creates a ticket, buys on the market,
 * then updates the transaction and polls it while it is InProcess. RecoverPurchaseAsync repeats
 * the update-and-poll part for a purchase the store already holds, without a ticket. The caller
 * then passes a completed result to Acknowledged, which fulfills the purchase in the store and
 * acknowledges it on the server. Cancel, fulfill and acknowledge run as async void calls and
 * report their outcome only through Metronome events.
 */
using System.Collections.Generic;
using InAppPurchases;
using Melretix.Metronome.Abstractions;
using Melretix.PaymentFlow.Exceptions;
using Melretix.PaymentFlow.Instrumentation;
using Melretix.Payments.Models.Transactions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melretix.PaymentFlow.Models;
using XLog;
using static Melretix.PaymentFlow.Exceptions.MessageHelper;

namespace Melretix.PaymentFlow
{
    public class PaymentFlowService<TPurchase> : IPaymentFlowService
        where TPurchase : Purchase
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(PaymentFlowService<TPurchase>));
        private readonly IPurchaseServiceFacade<TPurchase> _purchaseServiceFacade;
        private readonly ITransactionsFacade<TPurchase> _transactionFacade;

        public PaymentFlowService(
            IPurchaseServiceFacade<TPurchase> purchaseServiceFacade,
            ITransactionsFacade<TPurchase> transactionFacade)
        {
            _purchaseServiceFacade = purchaseServiceFacade;
            _transactionFacade = transactionFacade;

            // MetronomeExtension.Log is static, so each new PaymentFlowService replaces the logger
            // that every instance's Metronome reports use.
            MetronomeExtension.Log = Log;
        }

        /// <summary>
        /// Wraps the raw purchase service in DefaultPurchaseServiceFacade and otherwise behaves
        /// like the main constructor.
        /// </summary>
        [System.Obsolete("Use constructor that takes IPurchaseServiceFacade parameter.")]
        public PaymentFlowService(
            IPurchaseService<TPurchase> purchaseService,
            ITransactionsFacade<TPurchase> transactionFacade) : this(
            new DefaultPurchaseServiceFacade<TPurchase>(purchaseService),
            transactionFacade)
        {
        }

        /// <summary>
        /// MetronomeManager.Instance is read on each access rather than being stored per instance.
        /// </summary>
        private static IMetronome Metronome => MetronomeManager.Instance;

        public async Task<List<RecoverablePurchase>> GetRecoverablePurchasesAsync()
        {
            // Subscription SKUs map to ProductType.Subscription; every other SKU type, InApp
            // included, maps to Consumable.
            var recoverablePurchases = (await _purchaseServiceFacade.GetRecoverablePurchases().ConfigureAwait(false))
                .Select(p =>
                    new RecoverablePurchase
                    {
                        MobileProductName = p.ProductName,
                        ProductType = p.SkuType == SkuType.Subscription ? ProductType.Subscription : ProductType.Consumable
                    }).ToList();
            
            Log.Info($"GetRecoverablePurchases() - Count: {recoverablePurchases.Count}");

            return recoverablePurchases;
        }

        public async Task<PurchaseResult> PurchaseAsync(ProductInfo productInfo, CancellationToken token)
        {
            Log.Info($"Purchase of {productInfo.MobileProductName} started.");
            // The readiness check comes first, so a store that cannot make payments fails before
            // any server transaction is created.
            if (!await _purchaseServiceFacade.EnsureInitialized())
            {
                throw new PurchasingUnavailableException("Purchase service is not initialized to make payments.");
            }

            // The token is checked here; after this point it is honoured only by the facade calls
            // it is passed to.
            token.ThrowIfCancellationRequested();

            // A product that already has a Purchased store purchase must go through
            // RecoverPurchaseAsync, since buying it again would leave two purchases for one
            // product.
            if ((await GetRecoverablePurchasesAsync()).Any(p => p.MobileProductName == productInfo.MobileProductName))
            {
                Log.Error($"Attempt to purchase unfulfilled purchase! MobileProductName: {productInfo.MobileProductName}");
                throw new PurchaseForbiddenException("You cannot buy a product from the recovery list.");
            }

            var result = new PurchaseResult();

            // Throws, through CreateTransactionAsync, before anything is bought when the server
            // gives no ticket.
            var transactionTicket = await CreateTransactionAsync(productInfo, token);
            var paymentInfo = new PaymentRequestInfo { ProductInfo = productInfo, TransactionTicket = transactionTicket };
            Metronome.PaymentTransactionCreated(paymentInfo);

            TPurchase purchase;
            try
            {
                purchase = await _purchaseServiceFacade.PurchaseProduct(paymentInfo).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                // The market call threw, so the ticket just created is cancelled and
                // default(TPurchase), which is null here, is reported because no purchase object
                // exists.
                CancelTransaction(paymentInfo);
                Metronome.ProductPurchaseFailedOnMarket(paymentInfo, default(TPurchase), ex);
                throw new PurchaseFailedException($"Exception on trying to purchase on market purchase. Exception : {ex.Message}", "Exception", ex);
            }

            // Only Purchased continues to the server update. UserCanceled returns normally,
            // Pending throws but leaves the transaction open, and every other status cancels the
            // transaction and throws.
            switch (purchase.Status)
            {
                case PurchaseStatus.Purchased:
                    result.Purchase = purchase;
                    Metronome.ProductPurchased(paymentInfo, purchase);
                    break;
                case PurchaseStatus.UserCanceled:
                    CancelTransaction(paymentInfo);
                    // This result is returned without a transaction, and Acknowledged rejects it.
                    result.State = PurchaseState.CancelledByUser;
                    Metronome.ProductPurchaseCancelledByUser(paymentInfo, purchase);
                    return result;
                case PurchaseStatus.Pending:
                    Metronome.ProductPurchaseIsPending(paymentInfo, purchase);
                    // No cancel is sent, and the ticket travels in the exception so the pending
                    // purchase can be matched to its transaction later.
                    throw new PurchaseIsPendingException(productInfo.MobileProductName, transactionTicket);
                default:
                    CancelTransaction(paymentInfo);
                    Metronome.ProductPurchaseFailedOnMarket(paymentInfo, purchase);
                    throw new PurchaseFailedException($"Purchase on market failed : {purchase.UserFriendlyError} Error : {purchase.Error} ErrorDescription : {purchase.ErrorDescription}", purchase.Error.ToString());
            }

            TransactionStatus transactionStatus;
            try
            {
                // At this point the market purchase has succeeded, so a failed update neither
                // cancels the transaction nor fulfills the purchase; the exception alone reports
                // it.
                transactionStatus = await _transactionFacade.UpdateTransactionAsync(purchase, transactionTicket, token).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                Metronome.PaymentTransactionUpdateFailed(transactionTicket, productInfo.MobileProductName, ex, pageAttributeId: productInfo.PageAttributeId);
                throw new TransactionIncompleteException($"Failed to update transaction. {GetErrorMessage(ex)}", ex);
            }

            // InProcess means the server has not settled yet, so polling continues in
            // WaitForTransactionToCompleteAsync until the status changes or the token is
            // cancelled.
            if (transactionStatus.status == TransactionStatuses.InProcess)
            {
                Metronome.PaymentTransactionUpdatedAndInProcess(transactionTicket, productInfo.MobileProductName, pageAttributeId: productInfo.PageAttributeId);
                try
                {
                    // if transaction status is pending further polling is required
                    transactionStatus = await _transactionFacade.WaitForTransactionToCompleteAsync(transactionTicket, token).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    // Reports the last known status, which is InProcess, along with the error.
                    Metronome.PaymentTransactionUpdateFailed(transactionTicket, productInfo.MobileProductName, ex, transactionStatus.status, productInfo.PageAttributeId);
                    throw new TransactionIncompleteException($"Transaction incomplete. {GetErrorMessage(ex)}", ex);
                }
            }

            // Only Ok and AlreadyProvided count as success here; AcknowledgedByUser is accepted
            // only in recovery.
            if (transactionStatus.status != TransactionStatuses.Ok && transactionStatus.status != TransactionStatuses.AlreadyProvided)
            {
                if (transactionStatus.status == TransactionStatuses.FulfilledExternally)
                {
                    // With FulfilledExternally the purchase is still fulfilled in the store, and
                    // the exception is still thrown afterwards.
                    Fulfill(purchase, transactionTicket);
                }

                Metronome.PaymentTransactionFailed(transactionTicket, productInfo.MobileProductName, transactionStatus.status, productInfo.PageAttributeId);

                throw new PaymentTransactionFailedException($"Payment transaction failed. TransactionStatus : {transactionStatus.status}", transactionStatus.status);
            }

            Metronome.PaymentTransactionSucceeded(transactionTicket, productInfo.MobileProductName, transactionStatus.status, productInfo.PageAttributeId);

            // result.Purchase was already set in the Purchased branch; State becomes
            // PurchaseCompleted, so Acknowledged will fulfill and acknowledge it.
            result.PaymentTransaction = new PaymentTransaction(transactionStatus.transactionInfo);
            result.State = PurchaseState.PurchaseCompleted;

            Log.Info($"Purchase completed {productInfo.MobileProductName}");
            return result;
        }

        public Task<PurchaseResult> RecoverPurchaseAsync(RecoverablePurchase recoverablePurchase, CancellationToken token)
        {
            return RecoverPurchaseAsync(recoverablePurchase.MobileProductName, token);
        }

        /// <summary>
        /// Finds the store purchase by product name and updates the server transaction with a null
        /// ticket, so the server must identify it from the purchase alone. Polling and the status
        /// checks follow the same rules as PurchaseAsync.
        /// </summary>
        public async Task<PurchaseResult> RecoverPurchaseAsync(string productName, CancellationToken token)
        {
            Log.Info("Recovery called for " + productName);
            var recoverablePurchases = await _purchaseServiceFacade.GetRecoverablePurchases();

            // Cancellation is checked only after the store query and before the server update.
            token.ThrowIfCancellationRequested();

            // If several purchases share the name, only the first is recovered.
            var productToRecover = recoverablePurchases.FirstOrDefault(p => p.ProductName == productName);
            if (productToRecover == null)
            {
                throw new InvalidProductException("Purchase to recover was not found.", productName);
            }

            TransactionStatus transactionStatus;
            try
            {
                transactionStatus = await _transactionFacade.UpdateTransactionAsync(productToRecover, null, token);
            }
            catch (System.Exception ex)
            {
                Metronome.PaymentTransactionUpdateFailed(null, productToRecover.ProductName, ex);
                throw new TransactionIncompleteException($"Failed to update transaction. { GetErrorMessage(ex) }", ex);
            }

            if (transactionStatus.status == TransactionStatuses.InProcess)
            {
                // The ticket comes from the server response because recovery starts without one,
                // so a response with status InProcess needs a transactionInfo.
                var transactionTicket = transactionStatus.transactionInfo.transactionTicket;
                Metronome.PaymentTransactionUpdatedAndInProcess(transactionTicket, productName);
                try
                {
                    // if transaction status is pending further polling is required
                    transactionStatus = await _transactionFacade.WaitForTransactionToCompleteAsync(transactionTicket, token);
                }
                catch (System.Exception ex)
                {
                    Metronome.PaymentTransactionUpdateFailed(transactionTicket, productName, ex, transactionStatus.status);
                    throw new TransactionIncompleteException($"Transaction incomplete. {GetErrorMessage(ex)}", ex);
                }
            }

            // Recovery also accepts AcknowledgedByUser, which PurchaseAsync would treat as a
            // failure.
            if (transactionStatus.status != TransactionStatuses.Ok && transactionStatus.status != TransactionStatuses.AlreadyProvided &&
                transactionStatus.status != TransactionStatuses.AcknowledgedByUser)
            {
                if (transactionStatus.status == TransactionStatuses.FulfilledExternally)
                {
                    // transactionInfo may be absent on failure, hence the null-conditional ticket
                    // passed to Fulfill and to the failure report.
                    Fulfill(productToRecover, transactionStatus.transactionInfo?.transactionTicket);
                }

                Metronome.PaymentTransactionFailed(transactionStatus.transactionInfo?.transactionTicket, productName, transactionStatus.status);

                throw new PaymentTransactionFailedException($"Payment transaction failed. TransactionStatus : {transactionStatus.status}", transactionStatus.status);
            }

            Metronome.PaymentTransactionSucceeded(transactionStatus.transactionInfo.transactionTicket, productName, transactionStatus.status);

            // For example, AcknowledgedByUser gives State AlreadyAcknowledged, while Ok or
            // AlreadyProvided gives PurchaseCompleted, which the caller must still pass to
            // Acknowledged.
            var result = new PurchaseResult
            {
                Purchase = productToRecover,
                State = transactionStatus.status == TransactionStatuses.AcknowledgedByUser ? PurchaseState.AlreadyAcknowledged : PurchaseState.PurchaseCompleted,
                PaymentTransaction = new PaymentTransaction(transactionStatus.transactionInfo)
            };
            if (result.State == PurchaseState.AlreadyAcknowledged)
            {
                // The server side is already acknowledged, so only store fulfillment is left and
                // it starts here; a later Acknowledged call does nothing for this state.
                Fulfill(productToRecover, transactionStatus.transactionInfo.transactionTicket);
            }

            Log.Info("Recovery completed " + productToRecover.ProductName);
            return result;
        }

        /// <summary>
        /// Returns before fulfillment and the server acknowledgement finish, because both calls are
        /// async void. States other than CancelledByUser and PurchaseCompleted are ignored.
        /// </summary>
        public void Acknowledged(PurchaseResult purchaseResultToAcknowledge)
        {
            Log.Info("Acknowledged called for " + purchaseResultToAcknowledge.Purchase?.ProductName);
            if (purchaseResultToAcknowledge.State == PurchaseState.CancelledByUser)
            {
                throw new System.ArgumentException("Cannot acknowledge purchaseResult in PurchaseState.CancelledByUser state.");
            }

            if (purchaseResultToAcknowledge.State == PurchaseState.PurchaseCompleted)
            {
                // PaymentTransaction must be set, and for a PurchaseCompleted result both flows
                // set it.
                Fulfill(purchaseResultToAcknowledge.Purchase, purchaseResultToAcknowledge.PaymentTransaction.TransactionTicket);
                AcknowledgeOnServer(purchaseResultToAcknowledge);
            }
        }

        /// <summary>
        /// Exceptions from fulfillment are caught here and turned into a Metronome failure event,
        /// so they never reach the caller.
        /// </summary>
        private async void Fulfill(Purchase purchase, long? transactionTicket)
        {
            try
            {
                // The as cast gives null when the Purchase passed in is not a TPurchase.
                await _purchaseServiceFacade.FulfillPurchase(purchase as TPurchase).ConfigureAwait(false);
                Metronome.ProductPurchaseFulfilled(transactionTicket, purchase);
            }
            catch (System.Exception ex)
            {
                Metronome.ProductPurchaseFulfillmentFailed(transactionTicket, purchase, ex);
            }
        }

        private async void AcknowledgeOnServer(PurchaseResult purchaseResult)
        {
            var transactionTicket = purchaseResult.PaymentTransaction.TransactionTicket;
            try
            {
                // Currently calling the acknowledge api asynchronously as it blocks the inapp purchase (on market) till the api response arrives.
                await _transactionFacade.AcknowledgeTransactionAsync(transactionTicket, CancellationToken.None).ConfigureAwait(false);
                // Because State changes only after the server call succeeds, calling Acknowledged
                // again before then starts a second fulfillment and acknowledgement.
                purchaseResult.State = PurchaseState.AlreadyAcknowledged;
                Metronome.PaymentTransactionAcknowledged(transactionTicket, purchaseResult.Purchase.ProductName);
            }
            catch (System.Exception ex)
            {
                Metronome.PaymentTransactionAcknowledgeFailed(transactionTicket, purchaseResult.Purchase.ProductName, ex);
            }
        }

        private async Task<long> CreateTransactionAsync(ProductInfo productInfo, CancellationToken token)
        {
            Transaction transaction;
            try
            {
                transaction = await _transactionFacade.CreateTransactionAsync(productInfo, token).ConfigureAwait(false);
            }
            catch (System.OperationCanceledException ex)
            {
                Metronome.PaymentTransactionCreationFailed(productInfo, null, ex);
                throw;
            }
            catch (System.Exception ex)
            {
                Metronome.PaymentTransactionCreationFailed(productInfo, null, ex);
                throw new TransactionCreationFailedException($"Failed to create transaction. {GetErrorMessage(ex)}", ex);
            }

            // A response with no ticket means the server refused to create the transaction; its
            // status goes into both the event and the exception.
            if (!transaction.transactionTicket.HasValue)
            {
                Metronome.PaymentTransactionCreationFailed(productInfo, transaction.status);
                throw new TransactionNotCreatedException($"Transaction creation rejected by server. Status : {transaction.status}", transaction.status, productInfo.PageAttributeId);
            }

            return transaction.transactionTicket.Value;
        }

        private async void CancelTransaction(PaymentRequestInfo paymentRequestInfo)
        {
            try
            {
                // Uses CancellationToken.None so the cancel still reaches the server after the
                // purchase token has been cancelled.
                await _transactionFacade.CancelTransactionAsync(paymentRequestInfo.TransactionTicket, CancellationToken.None).ConfigureAwait(false);
                Metronome.PaymentTransactionCancelled(paymentRequestInfo);
            }
            catch (System.Exception ex)
            {
                Metronome.PaymentTransactionCancellationFailed(paymentRequestInfo, ex);
            }
        }
    }
}
