using System.Threading;
using System.Threading.Tasks;
using InAppPurchases;
using InAppPurchases.GooglePlay;
using Melretix.Payments;
using Melretix.Payments.Models.Transactions;

namespace Slots.Common.PaymentsV2.NPS
{
    /// <summary>
    /// Verifies a Google Play payment at the payments gateway: the store's signed purchase data
    /// updates the payment's server transaction (its extra's id; none in a recovery). Paid or already
    /// given counts as verified, a transaction still in process is tried again later, and a refused
    /// one is unrecoverable.
    /// </summary>
    public class GooglePlayPaymentVerifier : IPaymentVerifier<GooglePlayPurchase, PaymentExtra>
    {
        private readonly IUpdateTransactionApiService _updateTransactionApiService;

        public GooglePlayPaymentVerifier(IUpdateTransactionApiService updateTransactionApiService)
        {
            _updateTransactionApiService = updateTransactionApiService;
        }

        public async Task Verify(Payment<GooglePlayPurchase, PaymentExtra> payment)
        {
            long? ticket = long.TryParse(payment.Extra?.TransactionId, out var id) ? id : null;
            var result = await _updateTransactionApiService.UpdateTransactionAsync(new GooglePaymentUpdateTransactionParameters
            {
                PaymentMethod = PaymentMethod.Android,
                TransactionTicket = ticket,
                Recovery = !ticket.HasValue,
                SignedData = payment.Purchase.PurchaseOriginalJson,
                Signature = payment.Purchase.PurchaseSignature,
            }, CancellationToken.None);
            switch (result.status)
            {
                case TransactionStatus.Status.Ok:
                case TransactionStatus.Status.AlreadyProvided:
                case TransactionStatus.Status.FulfilledExternally:
                    payment.VerifyStatus = VerifyStatus.Verified;
                    break;
                case TransactionStatus.Status.InProcess:
                case TransactionStatus.Status.Pending:
                case TransactionStatus.Status.UnexpectedError:
                    payment.VerifyStatus = VerifyStatus.NeedRetry;
                    break;
                default:
                    payment.VerifyStatus = VerifyStatus.Unrecoverable;
                    payment.ErrorDescription = result.status;
                    break;
            }
        }
    }
}
