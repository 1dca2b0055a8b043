/*
 * Hooks for one slot spin cycle, each returning an interval action to run: start, stop on the view
 * reels, then after-spin with win lines; enums name spin and wild modes.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.SlotBehavior {
    public interface ISlotBehavior {
        AbstractIntervalAction StartSpin();
        AbstractIntervalAction StopSpin(List<List<int>> viewReels);
        AbstractIntervalAction AfterSpin(List<Line> winLines, List<List<int>> viewReels);
    }

    public enum SpinBehaviorMode {
        Regular = 0, Free, Scatter, Bonus, ReSpin
    }

    public enum WildBehaviorMode {
        NormalWild = 0, ExpandingWild
    }
}
