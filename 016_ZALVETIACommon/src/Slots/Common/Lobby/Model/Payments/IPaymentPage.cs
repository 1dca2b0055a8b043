using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.Payments
{
    /// <summary>
    /// A payment page from the server: its id, which a purchase names, and its offers (currency infos) of each kind.
    /// </summary>
    public interface IPaymentPage
    {
        string PaymentPageId { get; }

        /// <summary>The page's offers of type T, in the page's order.</summary>
        IList<T> GetCurrencyInfos<T>();
    }

    /// <summary>
    /// A coins offer; mgapEnabled: a mini-game follows its purchase.
    /// </summary>
    public class CoinsCurrencyInfo
    {
        public bool mgapEnabled { get; set; }
    }

    /// <summary>
    /// A time travel bonus offer (spins or coins).
    /// </summary>
    public class TtbCurrencyInfo
    {
    }
}
