/*
 * Builds the start and stop action sequences for a respin, in which the respin reels spin again
 * while icon 0 on the bonus reels is highlighted. BuildStartRespinPlan starts the bonus
 * anticipator on bonusReels, plays a popup with icon animations and glows, and then starts the
 * respin reels one by one. BuildStopRespinPlan stops them one by one, starts the anticipator on
 * reels that land icon 0, and resets the glows. RespinReelAction does the staggering for both
 * plans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot75
{
    internal class WildQueensRespinPlanBuilder
    {
        /// <summary>
        /// Formats glow object ids. Only indexes 0 and 1 are used, matching the two icon positions
        /// that BuildBonusIconsAction handles.
        /// </summary>
        private const string GlowTemplate = "glow_{0}";
        private readonly ReelEngine _engine;
        private readonly IReelAnimationActivator _respinActivator;
        private readonly IReelAnimationActivator _bonusAnticipator;
        private readonly SceneObject _scene;
        private readonly IReelsLinesObject _lineRenderer;

        public WildQueensRespinPlanBuilder(ReelEngine engine, IReelsLinesObject lineRenderer, IReelAnimationActivator respinActivator, IReelAnimationActivator bonusAnticipator, SceneObject scene)
        {
            _engine = engine;
            _lineRenderer = lineRenderer;
            _respinActivator = respinActivator;
            _bonusAnticipator = bonusAnticipator;
            _scene = scene;
        }

        public AbstractIntervalAction BuildStartRespinPlan(List<int> respinReels, List<int> bonusReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return
                new SequenceInterval(new FuncIntervalAction(() =>
                                                            {
                                                                // Anticipators start at once, before the popup runs.
                                                                foreach (var reel in bonusReels)
                                                                {
                                                                    _bonusAnticipator.Start(reel, 0, 0, 0);
                                                                }
                                                            }, true),
                                     BuildRespinAnimation(bonusReels),
                                     ActionPlans.Line.ClearLines(_lineRenderer),
                                     ActionPlans.Sounds.PlayLooping(sounds.GetStartSpinSound()),
                                     BuildStartRespin(respinReels, config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration));
        }

        public AbstractIntervalAction BuildStopRespinPlan(List<int> respinReels, List<int> bonusReels, int delay, List<List<int>> viewReels, IReelSoundModel sounds)
        {
            return new SequenceInterval(
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()),
                BuildStopRespin(respinReels, delay, viewReels),
                new FuncIntervalAction(() =>
                                       {
                                           // Both glows return to their default state after every
                                           // respin stop, whether or not they were shown.
                                           for (var i = 0; i < 2; i++)
                                           {
                                               _scene.FindById<SceneObject>(string.Format(GlowTemplate, i)).PostStateMachineEvent("default");
                                           }
                                           // Counts reels whose final column contains icon 0. With
                                           // exactly three, all anticipators keep running;
                                           // otherwise those on bonusReels are stopped.
                                           // Anticipators that BuildStopRespin started on other
                                           // reels are not stopped here.
                                           var reelsOnId = viewReels.Count(r => r.Contains(0));
                                           if (reelsOnId == 3)
                                           {
                                               return;
                                           }
                                           foreach (var reel in bonusReels)
                                           {
                                               _bonusAnticipator.Stop(reel, 0, 0, 0);
                                           }
                                       }, true));
        }

        public AbstractIntervalAction BuildStartRespin(List<int> respinReels, int delay, Vector2D velocity, int acceleration)
        {
            // The acceleration value is passed to Start as its time argument.
            return RespinReelAction(respinReels, delay, reel => _engine.Start(reel, velocity, acceleration));
        }

        public AbstractIntervalAction BuildStopRespin(List<int> respinReels, int delay, List<List<int>> viewReels)
        {
            return
                new SequenceInterval(RespinReelAction(respinReels, delay, reel =>
                                                                           {
                                                                               // viewReels is indexed by reel number, so it must
                                                                               // have a column for every reel in respinReels.
                                                                               _engine.Stop(reel, viewReels[reel]);
                                                                               // A reel that lands icon 0 starts its anticipator
                                                                               // right after it stops.
                                                                               if (viewReels[reel].Contains(0))
                                                                               {
                                                                                   _bonusAnticipator.Start(reel, 0, 0, 0);
                                                                               }
                                                                           }));
        }

        private AbstractIntervalAction BuildRespinAnimation(List<int> reels)
        {
            // The parallel step waits for the longer of the rounded popup show duration and the
            // icon 0 animation duration. The popup is hidden only after both have had time to
            // play.
            return new SequenceInterval(
                new FuncIntervalAction(() => _respinActivator.Start(0, 0, 0, 0), true),
                BuildBonusIconsAction(reels), 
                new ParallelInterval(new EmptyIntervalAction(0)
                                                 {
                                                     DurationInMilliseconds = (int)Math.Round(_respinActivator.AnimationDuration(0, 0, 0, 0))
                                                 },
                                     new EmptyIntervalAction(0)
                                         {
                                             DurationInMilliseconds = _engine.IconModel.Icon(0, true, 0).GetActions()[string.Empty].DurationInMilliseconds
                                         }),
                new FuncIntervalAction(() => _respinActivator.Stop(0, 0, 0, 0), true));
        }

        private AbstractIntervalAction BuildBonusIconsAction(List<int> reels)
        {
            // Distinct drops repeated entries, so each found icon is handled once.
            var bonusIconsOnReels =
                WildQueensHelper.GetAllIconsById(_engine, 0)
                                .Distinct()
                                .ToList();
            var actions = new List<AbstractIntervalAction>();
            var holder = _scene.FindById<SceneObject>("icons_holder");
            // Only the first two found icons are handled, one per glow. Glow i always belongs to
            // the i-th found icon, so skipping an icon whose reel is not in reels leaves that glow
            // hidden.
            for (var i = 0; i < 2; i++)
            {
                if (i >= bonusIconsOnReels.Count)
                {
                    continue;
                }
                var bonusIcon = bonusIconsOnReels[i];
                if (!reels.Contains(bonusIcon.Item1))
                {
                    continue;
                }
                actions.Add(ActionPlans.Line.StartAnimationOnIcon(_engine, bonusIcon.Item1, bonusIcon.Item2, string.Empty));
                // The loop variable is copied because each lambda would otherwise capture the
                // single for variable and read its final value.
                var index = i;
                actions.Add(new FuncIntervalAction(() =>
                                                           {
                                                               var glow = _scene.FindById<SceneObject>(string.Format(GlowTemplate, index));
                                                               // The icon's Item3 position is added to the icons
                                                               // holder's position to place the glow.
                                                               glow.TransformModel.Position = bonusIcon.Item3 + holder.TransformModel.Position;
                                                               glow.PostStateMachineEvent("show");
                                                           }, true));
            }
            return new ParallelInterval(actions);
        }

        private static AbstractIntervalAction RespinReelAction(IEnumerable<int> indexes, int delay, Action<int> action)
        {
            var result = new List<AbstractIntervalAction>();
            foreach (var index in indexes)
            {
                // Each step carries the reel index and lasts delay, so inside the sequence
                // successive reels are spaced by delay. With delay 100 and reels [1, 3], reel 3 is
                // handled 100 after reel 1.
                var step = new DiscreteIntervalAction<int>().WithParameters((float)delay, index);
                step.ValueChange += action;
                result.Add(step);
            }
            return new SequenceInterval(result);
        }
    }
}
