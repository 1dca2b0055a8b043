using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot119
{
    /// <summary>
    /// An engine's icons of machine 119's family's slots: one-cell icons as the reels give them; a cell cut off a symbol
    /// at the reel's edge takes the free spins' wild.
    /// </summary>
    public class Slot119IconEnumerator : SymbolEnumerator
    {
        public Slot119IconEnumerator(int reelCount, int lineCount, int wildIconId)
            : base(reelCount, lineCount, new List<Symbol>(), reel => wildIconId)
        {
        }
    }
}
