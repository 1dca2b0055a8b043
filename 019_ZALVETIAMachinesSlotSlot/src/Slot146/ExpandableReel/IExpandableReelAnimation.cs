/*
 * Builds one interval action for a reel animation from a reel count, an icon position, a symbol
 * size and a list of int scales.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel
{
    interface IExpandableReelAnimation
    {
        AbstractIntervalAction GetReelAnimation(int reelCount, Vector2D iconPos, Vector2D symbolSize,List<int> scales);
    }
}
