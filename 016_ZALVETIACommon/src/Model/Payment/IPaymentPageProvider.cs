using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;
using Slots.Common.PaymentsV2;
using ZALVETIA.Common.UserInterface;

namespace ZALVETIA.Common.Model.Payment
{
    /// <summary>
    /// Fetches the payment page of a payment type.
    /// </summary>
    public interface IPaymentPageProvider
    {
        /// <summary>Without any overlay or error popup.</summary>
        Task<IPaymentPage> GetPaymentPageSilentAsync(PaymentType paymentType, CancellationToken token);

        /// <summary>Errors are shown on the given screen.</summary>
        Task<IPaymentPage> GetPaymentPage(PaymentType paymentType, IViewContext screen);
    }

    /// <summary>
    /// Buys an offer of a payment page.
    /// </summary>
    public interface IPaymentFacade
    {
        Task<PaymentInfo> Buy(ProductType productType, string paymentPageId, object currencyInfo, TransactionSource transactionSource, PaymentType paymentType, ulong? tranFunnelId);
    }
}
