using Slots.Common.Payments.Model;

namespace Slots.Common.Events.Vault2
{
    /// <summary>
    /// Where a request to buy the vault came from.
    /// </summary>
    public enum Vault2BuySource
    {
        Vault_2_Button
    }

    /// <summary>
    /// Asks for the vault's payment page to be bought.
    /// </summary>
    public class Vault2BuyEvent
    {
        public Vault2BuyEvent(PaymentPageLppcModel paymentPage, Vault2BuySource source)
        {
            PaymentPage = paymentPage;
            Source = source;
        }

        public PaymentPageLppcModel PaymentPage { get; }

        public Vault2BuySource Source { get; }
    }

    /// <summary>
    /// Shows the full vault's tooltip: what unlocking it costs, through which payment page, and
    /// whether a reset timer runs.
    /// </summary>
    public class Vault2ShowMaxedOutTooltipEvent
    {
        public Vault2ShowMaxedOutTooltipEvent(PaymentPageLppcModel paymentPage, double cost, bool isResetTimerEnabled)
        {
            PaymentPage = paymentPage;
            Cost = cost;
            IsResetTimerEnabled = isResetTimerEnabled;
        }

        public PaymentPageLppcModel PaymentPage { get; }

        public double Cost { get; }

        public bool IsResetTimerEnabled { get; }
    }
}
