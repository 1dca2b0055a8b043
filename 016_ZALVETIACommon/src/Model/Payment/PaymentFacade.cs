/*
 * Buys an offer of a payment page through the store's payment flow and maps the outcome to a
 * payment status. The caller's currency info is read as a CurrencyInfo, and its page attribute id
 * and product name, with the transaction source as a number, make up the product that is bought.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.PaymentFlow;
using Melretix.PaymentFlow.Exceptions;
using Melretix.PaymentFlow.Models;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;
using Slots.Common.PaymentsV2;
using XLog;
using ProductType = Slots.Common.PaymentsV2.ProductType;

namespace ZALVETIA.Common.Model.Payment
{
    /// <summary>
    /// Buys an offer through the store's payment flow: a purchase the store completes is
    /// acknowledged, one the player did not pay ends cancelled, one the store holds is pending, and
    /// a flow that throws ends failed with the exception error.
    /// </summary>
    public class PaymentFacade : IPaymentFacade
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(PaymentFacade));

        private readonly IPaymentFlowService _paymentFlowService;

        public PaymentFacade(IPaymentFlowService paymentFlowService)
        {
            _paymentFlowService = paymentFlowService;
        }

        public async Task<PaymentInfo> Buy(ProductType productType, string paymentPageId, object currencyInfo, TransactionSource transactionSource, PaymentType paymentType, ulong? tranFunnelId)
        {
            // The cast runs before the try, so a currency info of another type throws out of Buy
            // instead of ending as a failed payment.
            var offer = (CurrencyInfo)currencyInfo;
            try
            {
                // No cancellation token is passed, so a cancelled purchase can only come from the
                // flow itself throwing OperationCanceledException.
                var result = await _paymentFlowService.PurchaseAsync(
                    new ProductInfo(offer.pageAttributeId, offer.mobileProductName, (long)transactionSource), CancellationToken.None);
                if (result.State == PurchaseState.CancelledByUser)
                {
                    return new PaymentInfo(PaymentStatusV2.Canceled);
                }
                // Every state other than CancelledByUser counts as paid. The result is
                // acknowledged before Completed is returned, so a caller that sees Completed knows
                // the store has been told.
                _paymentFlowService.Acknowledged(result);
                return new PaymentInfo(PaymentStatusV2.Completed);
            }
            catch (PurchaseIsPendingException)
            {
                return new PaymentInfo(PaymentStatusV2.Pending);
            }
            catch (OperationCanceledException)
            {
                // A flow that cancels by throwing ends the same way as a player who backs out.
                return new PaymentInfo(PaymentStatusV2.Canceled);
            }
            catch (Exception exception)
            {
                // Any other error is logged with the product and the page, then reported as Failed
                // with the exception error.
                Log.Error($"Purchase of {offer.mobileProductName} on page {paymentPageId} failed", exception);
                return new PaymentInfo(PaymentStatusV2.Failed, PaymentError.Exception);
            }
        }
    }
}
