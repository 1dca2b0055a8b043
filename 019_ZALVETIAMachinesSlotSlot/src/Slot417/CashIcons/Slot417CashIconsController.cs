/*
 * Adapts the generic cash icon controller to this slot by naming the price text "coin_value" and
 * supplying a factory that creates Slot417CashIconItem objects.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using Evtero.Scene.V3;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.CashIcons
{
    public class Slot417CashIconsController : CashIconsController<Slot417CashIconItem>
    {
        protected override string PriceTextName => "coin_value";

        protected override Slot417CashIconItem CreateItem(IIconModel iconModel, int iconId,
            IList<AbstractTextRendererNode> text, double price, string prefix)
        {
            // The icon model is not used; only the id, texts, price and prefix reach the item.
            return new Slot417CashIconItem(iconId, text, price, prefix);
        }
    }
}
