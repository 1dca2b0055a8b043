using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot355
{
    /// <summary>The 355 family's engines' icons: plain one-cell symbols, the reel's icons as they stand.</summary>
    public class Slot355IconEnumerator : SymbolEnumerator
    {
        public Slot355IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount, new List<Symbol>(), reel => reel)
        {
        }
    }
}
