/*
 * Expandable reel operations over view reels given as lists of icon id lists, with a fake icon id
 * and a disabled line: whether the feature applies, an int-to-int format map, and positions for
 * visible indexes, offset defaulting to 0.
 */
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel
{
    interface IExpandableReelOperation
    {
        bool IsFeatureEnable(List<List<int>> viewReels, int fakeIconId, int disableLine);
        Dictionary<int, int> ReelFormat(List<List<int>> viewReels, int fakeIconId, int disableLine);
        Dictionary<int, Vector2D> ChangeVisibleEntites(Dictionary<int, int> visibleIndexes, int sloLines,
            Vector2D symbolSize, int offset = 0);
    }
}
