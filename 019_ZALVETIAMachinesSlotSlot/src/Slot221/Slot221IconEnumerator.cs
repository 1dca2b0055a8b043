using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot221
{
    /// <summary>The reels' icons, one cell each (no icon spans several rows), that a nudge can feed.</summary>
    public class Slot221IconEnumerator : SymbolEnumerator, IDynamicNudgingIconEnumerator
    {
        public Slot221IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount, new List<Symbol>(), reel => reel)
        {
        }
    }
}
