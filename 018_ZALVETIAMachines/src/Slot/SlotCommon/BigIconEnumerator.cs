using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The enumerator of a slot with big icons (super symbols over several cells): it lays them on the reels'
    /// strips as the symbol enumerator does, and shows the last spin's icons until the first spin.
    /// </summary>
    public class BigIconEnumerator : SymbolEnumerator
    {
        public BigIconEnumerator(int reelCount, int lineCount, List<Symbol> symbols, List<List<int>> lastSpinResult,
            int[][] symbolReels)
            : base(reelCount, lineCount, symbols, reel => reel, symbolReels)
        {
            if (lastSpinResult != null)
            {
                SetInitialReels(lastSpinResult);
            }
        }
    }
}
