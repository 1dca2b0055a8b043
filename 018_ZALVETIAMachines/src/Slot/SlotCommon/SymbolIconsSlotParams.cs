using System;
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The parameters of a slot with super symbols: where the reels would cut a super symbol, the icon enumerator puts
    /// one of the machine's low icons instead.
    /// </summary>
    public class SymbolIconsSlotParams : DefaultGraphicsSlotParams
    {
        private readonly Random _random = new Random();

        /// <summary>The icons that fill a cell a cut super symbol leaves.</summary>
        public List<int> LowIcons { get; set; } = new List<int>();

        /// <summary>A random low icon for the reel; with no low icons, the reel's index, as the default enumerator has it.</summary>
        protected int CorrectionFunc(int reel)
        {
            return LowIcons == null || LowIcons.Count == 0 ? reel : LowIcons[_random.Next(LowIcons.Count)];
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new SymbolEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc);
        }
    }
}
