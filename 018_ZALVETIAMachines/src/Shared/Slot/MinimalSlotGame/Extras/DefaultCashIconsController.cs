using System.Collections.Generic;
using Evtero.Scene.V3;
using ReelsEngine;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;

namespace ZALVETIA.Machines.Shared.Slot.MinimalSlotGame.Extras
{
    /// <summary>The cash icons with the common item: an icon pays its price times the bet.</summary>
    public class DefaultCashIconsController : CashIconsController<CashIconItem>
    {
        protected override CashIconItem CreateItem(IIconModel iconModel, int iconId, IList<AbstractTextRendererNode> texts,
            double price, string prefix)
        {
            return new CashIconItem(iconId, texts, price, prefix);
        }
    }
}
