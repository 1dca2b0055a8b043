using System;
using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot124
{
    /// <summary>The machine's reels: the tall wilds as super symbols, a cut one filled by the correction function.</summary>
    internal class Slot124SymbolEnumerator : SymbolEnumerator
    {
        public Slot124SymbolEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, int[][] symbolReels = null)
            : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
        }
    }
}
