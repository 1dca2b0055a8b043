/*
 * Builds the blink of one win line for Slot414 in the sound-blink family, passing wild icon
 * indexes and an optional no-sound action through to its base. The CreateLineAnimation override
 * builds the same series as the Slot414 no-sound variant: a start for every animated icon, the
 * line blink, the stops, then a clear. This override adds no sound step of its own.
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
using SingleLineSoundBlinkAction = ZALVETIA.Machines.Core.Lines.SingleLineSoundBlinkAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Actions
{
    internal class Slot414SingleLineSoundBlinkAction : SingleLineSoundBlinkAction
    {
        /// <summary>
        /// Every parameter after wildIcons is optional, so callers pass them by name. lineModel,
        /// lineRenderer and config default to null here, and CreateLineAnimation reads Config and
        /// LineRenderer.
        /// </summary>
        public Slot414SingleLineSoundBlinkAction(IReelEngine engine, IEnumerable<Line> winLines,
            AnimationLinesDataItem animationData, IEnumerable<int> wildIcons,
            AbstractIntervalAction noSoundAction = null,
            ILineModel lineModel = null, IReelsLinesObject lineRenderer = null, ISpinConfig config = null,
            string animation = null, string singleAnimName = null) 
            : base(engine, winLines, animationData, wildIcons, noSoundAction, lineModel, lineRenderer, config, animation, singleAnimName)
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
                    // The longest animation among the batch's animated icons decides the blink
                    // length. This call has no null guard on the icon or its animation.
                    duration = Math.Max(duration, Engine.IconModel.Icon(icon.DrawableIndex, true)
                        .GetAnimation(_singleAnimName).DurationInMilliseconds);

                    animations.Add(StartAnimationOnIcon(icon.Reel, icon.Line));
                    // Stops are collected separately so every icon keeps animating through the
                    // whole blink and stops only after it.
                    stopAnimations.Add(StopAnimationOnIcon(icon.Reel, icon.Line));
                }
            }

            // Example: a batch with no animated icons leaves the duration at 0, so the blink runs
            // untimed for its configured duration and iterations.
            animations.Add(duration > 0
                ? (AbstractIntervalAction) new TimedIntervalAction(lineBlinkAction, duration)
                : lineBlinkAction);

            animations.AddRange(stopAnimations);

            // The clear is the final step of the series, after every icon stop.
            animations.Add(new ClearLinesAction(LineRenderer));

            return new SeriesAction(animations);
        }
    }
}
