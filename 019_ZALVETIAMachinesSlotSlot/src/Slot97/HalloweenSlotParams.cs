/*
 * Extends the default slot parameters with icon id fields and a list of low icons, which it passes
 * to the icon enumerator. It also shifts the reel view up by one symbol row for each row of the
 * tallest super symbol beyond the first.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenSlotParams : SlotCommon.DefaultGraphicsSlotParams
    {
        public int ProgressIcon;
        public int ProgressAdditionalIcon;
        public int MagicOrbIcon;
        public int StickyWildIcon;

        public List<int> LowIcons;

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new HalloweenIconEnumerator(SlotColumns, SlotRows, SuperSymbols, LowIcons);
        }

        public override IReelsConfig CreateReelConfig(GameComponent so)
        {
            // The cast requires the base method to return a DefaultReelsConfig.
            var reelsConfig = (DefaultReelsConfig)base.CreateReelConfig(so);
            // SuperSymbols must not be empty, since Max throws on an empty sequence. For example,
            // a tallest height of 3 with a symbol height of 100 gives an offset of (0, -200).
            var topUpIcons = SuperSymbols.Max(symbol => symbol.Height) - 1;
            reelsConfig.Offset = new Vector2D(0, -reelsConfig.SymbolSize.Y * topUpIcons);

            return reelsConfig;
        }
    }
}
