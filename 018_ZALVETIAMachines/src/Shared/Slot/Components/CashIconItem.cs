using System.Collections.Generic;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Components.CashIcons
{
    /// <summary>
    /// A cash icon on the reels: its price, shown on its texts as the amount it pays at the current bet.
    /// </summary>
    public class CashIconItem
    {
        public CashIconItem(int iconId, IList<AbstractTextRendererNode> texts, double price, string prefix)
        {
            IconId = iconId;
            Texts = texts;
            Price = price;
            Prefix = prefix;
        }

        public int IconId { get; }

        public double Price { get; }

        public string Prefix { get; }

        protected IList<AbstractTextRendererNode> Texts { get; }

        /// <summary>The amount the icon pays at the bet last shown.</summary>
        public long TotalWin { get; private set; }

        /// <summary>Shows the amount the icon pays at the given bet.</summary>
        public virtual void UpdateBet(double bet)
        {
            TotalWin = (long)GetTotalPrice(bet);
            var text = Prefix + TotalWin;
            foreach (var node in Texts)
            {
                node.TextRenderer.Text = text;
            }
        }

        /// <summary>The icon pays its price times the bet.</summary>
        protected virtual double GetTotalPrice(double bet)
        {
            return Price * bet;
        }
    }
}
