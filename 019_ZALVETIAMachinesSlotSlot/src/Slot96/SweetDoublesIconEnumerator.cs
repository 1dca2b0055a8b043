/*
 * Makes a chosen set of reels spin with matching symbols: the lowest reel in the set draws its
 * next icon normally and the others repeat the last icon it drew. GetNext must be called for the
 * lowest reel before the others; until then the stored index is -1 and they draw normally.
 * ResetSpecificReels returns every reel to normal enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    internal class SweetDoublesIconEnumerator : DefaultIconEnumerator
    {
        private int _doublesIconIndex = -1;
        private List<int> _reels = new List<int>();
        private int _firstSpecificReel;

        public SweetDoublesIconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        {
        }

        public void SetSpecificReels(IEnumerable<int> reels)
        {
            _reels = new List<int>(reels);
            // An empty set leaves the previous first reel unchanged, which has no effect because
            // no reel then matches.
            if (_reels.Count > 0)
            {
                _firstSpecificReel = _reels.Min();
            }
        }

        public void ResetSpecificReels()
        {
            _reels.Clear();
            _doublesIconIndex = -1;
            _firstSpecificReel = -1;
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            if (_reels.Contains(reelIndex))
            {
                if (reelIndex == _firstSpecificReel)
                {
                    var iconIndex = base.GetNext(reelIndex, enumerationIndex);
                    _doublesIconIndex = iconIndex;
                    return iconIndex;
                }
                // A negative index, such as the -1 reset value, falls back to normal
                // enumeration.
                if (_doublesIconIndex >= 0)
                {
                    return _doublesIconIndex;
                }
            }
            return base.GetNext(reelIndex, enumerationIndex);
        }
    }
}
