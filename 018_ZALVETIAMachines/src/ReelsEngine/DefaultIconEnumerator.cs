using System.Collections.Generic;

namespace ReelsEngine
{
    /// <summary>
    /// The reels' icons as the spin gives them, one cell an icon (no symbol spans cells): a cell cut off at the
    /// reel's edge takes the reel's index, as the slots' default enumerator has it.
    /// </summary>
    public class DefaultIconEnumerator : SymbolEnumerator, IIconEnumerator
    {
        public DefaultIconEnumerator(int reelCount, int lineCount)
            : base(reelCount, lineCount, new List<Symbol>(), reel => reel)
        {
        }

        /// <summary>
        /// A start's cell: the start's view laid on it (its index 0 the view's last row, as the engine's entity factory draws
        /// a start), as the enumerators that wrap this one read it (102's, 75's); a cell past the view from the strips.
        /// </summary>
        int IIconEnumerator.GetInitial(int reelIndex, uint enumerationIndex)
        {
            return enumerationIndex < LineCount ? WinTapes[reelIndex][LineCount - 1 - enumerationIndex] : GetNext(reelIndex, enumerationIndex);
        }
    }
}
