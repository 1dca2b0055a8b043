using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot118
{
    /// <summary>
    /// Which reels of a stopped view hold the icons of each of the config's anticipation groups: one flag a reel for
    /// each group, in the groups' order (a reel counts when any of its visible icons is one of the group's).
    /// </summary>
    internal class Slot118AnticipationHelper
    {
        protected readonly int _reelCount;
        protected readonly int _differentAnticipationIconCount;
        protected readonly int[][] _mixedAnticipationIcons;
        protected readonly List<bool[]> _commonReelHasAnticipationIcons = new List<bool[]>();

        public Slot118AnticipationHelper(int reelCount, Slot118Config customGameConfig)
        {
            _reelCount = reelCount;
            _mixedAnticipationIcons = customGameConfig.MixedAnticipationIcons;
            _differentAnticipationIconCount = _mixedAnticipationIcons.Length;
        }

        /// <summary>Each group's flags of the view last collected, a reel each.</summary>
        public IReadOnlyList<bool[]> ReelHasAnticipationIcons => _commonReelHasAnticipationIcons;

        /// <summary>Collects the view's flags anew (the last view's are dropped).</summary>
        public IReadOnlyList<bool[]> Collect(List<List<int>> viewReels)
        {
            _commonReelHasAnticipationIcons.Clear();
            CollectAnticipatedReels(viewReels);
            return _commonReelHasAnticipationIcons;
        }

        public virtual void CollectAnticipatedReels(List<List<int>> viewReels)
        {
            for (int i = 0; i < _differentAnticipationIconCount; i++)
            {
                var hasConditions = new bool[_reelCount];
                for (int r = 0; r < _reelCount; r++)
                    hasConditions[r] = viewReels[r].HasIntersection(_mixedAnticipationIcons[i]);

                _commonReelHasAnticipationIcons.Add(hasConditions);
            }
        }
    }
}
