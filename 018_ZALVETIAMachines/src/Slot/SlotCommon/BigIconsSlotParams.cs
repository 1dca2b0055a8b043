/*
 * Graphics slot parameters for big icons. The icon enumerator is built from the last spin result
 * and the single SymbolReels strip. The reel config is shifted vertically by OffSet symbol
 * heights.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class BigIconsSlotParams : DefaultGraphicsSlotParams
    {
        public List<List<int>> LastSpinResult { get; set; }
        public int OffSet { get; set; }

        public int[] SymbolReels { get; set; }

        public override IIconEnumerator CreateIconEnumerator()
        {
            // SymbolReels is wrapped as a one-element array of strips.
            return new BigIconEnumerator(SlotColumns, SlotRows, SuperSymbols, LastSpinResult, new[] {SymbolReels});
        }

        public override IReelsConfig CreateReelConfig(GameComponent so)
        {
            var conf = base.CreateReelConfig(so) as DefaultReelsConfig;
            // Shift upward: with a symbol height of 100 and OffSet 2, the offset is (0, -200).
            conf.Offset = new Vector2D(0, -conf.SymbolSize.Y*OffSet);
            return conf;
        }
    }
}
