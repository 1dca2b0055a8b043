/*
 * Builds the blink of one win line for Slot414 without sound, tying the length of the line's blink
 * to the animations of its icons. CreateLineAnimation collects start and stop actions for each
 * animated icon in the item's batch and measures the longest animation under the single-animation
 * name. These go into one series: all starts, the line blink, all stops, then a clear of the drawn
 * lines.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using SingleLineBlinkAction = ZALVETIA.Machines.Core.Lines.SingleLineBlinkAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Actions
{
    internal class Slot414SingleLineNoSoundBlinkAction : SingleLineBlinkAction
    {
        public Slot414SingleLineNoSoundBlinkAction(
            IReelEngine engine,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            AnimationLinesDataItem animationData,
            string singleAnimName = null) 
            : base(engine, winLines, lineModel, lineRenderer, config, animation, animationData, singleAnimName)
        {
        }

        protected override AbstractIntervalAction CreateLineAnimation()
        {
            var animations = new List<AbstractIntervalAction>();
            var stopAnimations = new List<AbstractIntervalAction>();
            var duration = 0f;
            var lineBlinkAction = new LineBlinkAction(LineRenderer, Config.BlinkDuration,
                Config.BlinkIterations, false);

            foreach (var icon in _animationData.IconsBatch)
            {
                if (icon.IsAnimated)
                {
                    // The longest animation among the batch's animated icons sets the duration. A
                    // missing animation under _singleAnimName is not guarded here.
                    duration = Math.Max(duration, Engine.IconModel.Icon(icon.DrawableIndex, true).GetAnimation(_singleAnimName).DurationInMilliseconds);
                    // Stops are kept in a separate list so that they come after the blink, not
                    // next to their starts.
                    animations.Add(StartAnimationOnIcon(icon.Reel, icon.Line));
                    stopAnimations.Add(StopAnimationOnIcon(icon.Reel, icon.Line));
                }
            }

            // With an animated icon the blink is limited to the longest icon animation.
            // Otherwise the blink runs its configured duration and iterations.
            animations.Add(duration > 0
                ? (AbstractIntervalAction) new TimedIntervalAction(lineBlinkAction, duration)
                : lineBlinkAction);

            // Example: icons lasting 800 and 1200 give a duration of 1200, so the blink is cut to
            // 1200 before the stops run.
            animations.AddRange(stopAnimations);

            // Clearing comes last so the drawn line is removed only after the icons have stopped.
            animations.Add(new ClearLinesAction(LineRenderer));

            return new SeriesAction(animations);
        }
    }
}
