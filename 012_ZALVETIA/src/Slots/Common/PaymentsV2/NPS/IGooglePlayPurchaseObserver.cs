using InAppPurchases;
using InAppPurchases.GooglePlay;

namespace Slots.Common.PaymentsV2.NPS
{
    /// <summary>
    /// Watches the program's Google Play payments, as the payment service reports them.
    /// </summary>
    public interface IGooglePlayPurchaseObserver : IPaymentObserver<GooglePlayPurchase, PaymentExtra>
    {
    }
}
