using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// One winning payline; IconsIndexes lists the icon positions on it.
    /// </summary>
    public class Line
    {
        public int LineIndex;

        public List<int> IconsIndexes;

        public long WinAmount;

        /// <summary>A scatter's pay or trigger, not a line's: its icons lie anywhere on the reels.</summary>
        public bool IsScatter;

        /// <summary>The award zone's scatter pay (its coins and scatters in the zone), as 417's answers send it.</summary>
        public bool IsAwardZone;
    }
}
