/*
 * A scatter line action on the core engine whose per-icon start and stop steps are built as
 * interval actions: each step looks up the stopped icon at a reel and line, then starts or stops
 * the action's animation on it.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Actions;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot354.WinLines
{
    /// <summary>
    /// The scatter line on the machines' own engine: the core's scatter line, whose
    /// icons are played and stopped one by one with its animation.
    /// </summary>
    internal class Slot354ScatterNoWinLineAction : ScatterLineAction
    {
        public Slot354ScatterNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            SoundPlayerNode winLinesSound, SoundPlayerNode spinSound, IEnumerable<int> scatterIcons)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winLinesSound, spinSound, scatterIcons)
        {
        }

        /// <summary>
        /// Both virtual steps go through one builder and differ only in the start flag, so a
        /// subclass may replace either step on its own.
        /// </summary>
        protected virtual AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex) =>
            IconAnimation(reelIndex, lineIndex, true);

        protected virtual AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex) =>
            IconAnimation(reelIndex, lineIndex, false);

        private AbstractIntervalAction IconAnimation(int reelIndex, int lineIndex, bool start)
        {
            // The icon is looked up when the action runs, not when it is built, so the step acts
            // on whatever icon stands at that cell at that moment.
            return new FuncIntervalAction(() =>
            {
                var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                // An empty cell makes the step do nothing instead of failing.
                if (icon == null)
                    return;
                if (start)
                    Engine.StartAnimation(icon, Animation);
                else
                    Engine.StopAnimation(icon, Animation);
            }, true);
        }
    }
}
