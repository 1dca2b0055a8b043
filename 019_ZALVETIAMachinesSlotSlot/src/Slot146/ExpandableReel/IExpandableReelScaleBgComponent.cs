/*
 * A scale background contract: a float reel delta plus interval actions that scale the scene, the
 * factor defaulting to 0, and scale the reels by a list.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel
{
    interface IExpandableReelScaleBgComponent
    {
        float ReelDelta { get; }
        AbstractIntervalAction ScaleScene(int scaleFactor = 0);
        AbstractIntervalAction ScaleReels(List<int> scales);
    }
}
