/*
 * Declares the slot behaviour contract: spin start, stop and after-spin steps each return an
 * interval action. Stop takes the visible reels as lists of ints, and after-spin also takes the
 * winning lines. Spin and wild mode enums sit alongside.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Utils;

using ZALVETIA.Machines.Core.ReelNetAPI.Model;


namespace ZALVETIA.Machines.Core.BaseGame.SlotBehavior
{
    public interface ISlotBehavior
    {
        AbstractIntervalAction StartSpin();

        AbstractIntervalAction StopSpin(List<List<int>> viewReels);

        AbstractIntervalAction AfterSpin(List<Line> winLines, List<List<int>> viewReels);
    }

    public enum SpinBehaviorMode
    {
        Regular,
        Free,
        Scatter,
        Bonus,
        ReSpin
    }

    public enum WildBehaviorMode
    {
        NormalWild,
        ExpandingWild
    }
}
