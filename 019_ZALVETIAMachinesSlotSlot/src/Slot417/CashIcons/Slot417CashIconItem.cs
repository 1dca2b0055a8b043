/*
 * Cash icon item for this slot: it turns its stored price into an amount relative to the bet and
 * formats values with its prefix.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using Evtero.Scene.V3;
using ReelsEngine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.CashIcons
{
    public class Slot417CashIconItem : CashIconItem
    {
        public Slot417CashIconItem(int iconId,
            IList<AbstractTextRendererNode> texts,
            double price,
            string prefix)
            : base(iconId, texts, price, prefix)
        {
        }

        protected override double GetTotalPrice(double bet)
        {
            // Price counts hundredths of the bet, so a price of 50 with a bet of 200 gives 50 *
            // 200 / 100 = 100.
            return Price * bet / 100;
        }
        
        protected virtual string Format(long value)
        {
            return Prefix + value.ToShortenedString(3, 1, "#.#", TypeExtensions.RoundingMode.Floor);
        }
    }
}
