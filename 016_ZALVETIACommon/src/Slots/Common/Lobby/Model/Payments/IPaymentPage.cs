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
    /// An offer of a payment page, read from the page's option and its additional data: the page
    /// attribute and store product a purchase names, and its price.
    /// </summary>
    public class CurrencyInfo
    {
        public long pageAttributeId;

        public string mobileProductName;

        public double cost;
    }

    /// <summary>
    /// A coins offer; mgapEnabled: a mini-game follows its purchase.
    /// </summary>
    public class CoinsCurrencyInfo : CurrencyInfo
    {
        public bool mgapEnabled { get; set; }
    }

    /// <summary>
    /// A time travel bonus offer (spins or coins).
    /// </summary>
    public class TtbCurrencyInfo : CurrencyInfo
    {
    }
}
