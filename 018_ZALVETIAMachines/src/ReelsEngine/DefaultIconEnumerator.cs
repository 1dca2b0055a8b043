using System.Collections.Generic;

namespace ReelsEngine
{
    /// <summary>
    /// The reels' icons as the spin gives them, one cell an icon (no symbol spans cells): a cell cut off at the
    /// reel's edge takes the reel's index, as the slots' default enumerator has it.
    /// </summary>
    public class DefaultIconEnumerator : SymbolEnumerator
    {
        public DefaultIconEnumerator(int reelCount, int lineCount)
            : base(reelCount, lineCount, new List<Symbol>(), reel => reel)
        {
        }
    }
}
