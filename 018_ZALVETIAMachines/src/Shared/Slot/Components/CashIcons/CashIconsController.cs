using System.Collections.Generic;
using Evtero.Scene.V3;
using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.Components.CashIcons
{
    /// <summary>
    /// The cash icons of a machine's reels: each registered icon (by its id in the icon model) gets its item, over the
    /// price texts its static and animated forms hold (the machine names the text), and shows what it pays at the
    /// current bet; a machine makes its own items.
    /// </summary>
    public abstract class CashIconsController<TItem> : ICashIconsController<TItem> where TItem : CashIconItem
    {
        private double _bet;

        /// <summary>The name of an icon's price text (an invented default; the machines name theirs).</summary>
        protected virtual string PriceTextName => "price_text";

        /// <summary>What an icon's amount is shown after.</summary>
        protected virtual string Prefix => string.Empty;

        /// <summary>The registered icons by their ids.</summary>
        protected Dictionary<int, TItem> IconsById { get; } = new Dictionary<int, TItem>();

        public IEnumerable<TItem> Icons => IconsById.Values;

        /// <summary>Registers the icon with its price; an id registered twice is an error.</summary>
        public virtual void RegisterIcon(IIconModel iconModel, int iconId, double iconPrice)
        {
            var texts = new List<AbstractTextRendererNode>();
            foreach (var animated in new[] { false, true })
            {
                var text = (iconModel.Icon(iconId, animated) as AbstractNode)?.FindById<AbstractTextRendererNode>(PriceTextName);
                if (text != null && !texts.Contains(text))
                {
                    texts.Add(text);
                }
            }
            var item = CreateItem(iconModel, iconId, texts, iconPrice, Prefix);
            IconsById.Add(iconId, item);
            item.UpdateBet(_bet);
        }

        /// <summary>Shows each icon's amount at the bet, and each icon registered later at it too.</summary>
        public void UpdateBet(double bet)
        {
            _bet = bet;
            foreach (var item in IconsById.Values)
            {
                item.UpdateBet(bet);
            }
        }

        public void ApplyMultiplier(IList<int> iconIds, double bet, int multiplier)
        {
            foreach (var iconId in iconIds)
            {
                if (IconsById.TryGetValue(iconId, out var item))
                {
                    item.UpdateBet(bet * multiplier);
                }
            }
        }

                protected bool IsIconExists(IIconModel iconModel, int iconId)
        {
            return IconsById.ContainsKey(iconId);
        }

        protected abstract TItem CreateItem(IIconModel iconModel, int iconId, IList<AbstractTextRendererNode> texts,
            double price, string prefix);
    }
}
