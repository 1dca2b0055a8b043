/*
 * Extends the base action plan builder so that spin and win presentation plans include a princess
 * animation and respin sound steps. BuildStartSpinPlan runs at the start of each spin. It clears
 * _firstEnter and, during a respin, replaces the base start plan with a shorter sequence. The
 * three sequence builders splice princess and sound steps into fixed positions of their action
 * lists. The wild checks treat any reel showing a wild icon as part of the win presentation. The
 * princess component's IsReSpin state decides which sound steps are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot74
{
    internal class Slot74ActionPlanBuilder : BaseActionPlanBuilder
    {
        private Slot74PrincessComponent _princessComponent;
        private Slot74LineAnimationComponent _lineAnimationComponent;
        /// <summary>
        /// Stays true until the first BuildStartSpinPlan call. While it is true, ContainsReel
        /// reports no reels and the regular line sequence leaves out the princess step.
        /// </summary>
        private bool _firstEnter = true;

        public Slot74ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, Slot74PrincessComponent princessComponent, Slot74LineAnimationComponent lineAnimationComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _lineAnimationComponent = lineAnimationComponent;
            _princessComponent = princessComponent;
        }

        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // Cleared before the respin check, so both branches mark the first spin as started.
            _firstEnter = false;
            if (!_princessComponent.IsReSpin)
            {
                return base.BuildStartSpinPlan(config, sounds, anticipatorConfig);
            }

            // During a respin the plan stops wild and anticipator animations, clears the lines and
            // plays the respin sound, in that order, before the reels accelerate.
            return new SequenceInterval(BuildStopWildPlan(),
                                        BuildStopAnticipatorAnimations(anticipatorConfig),
                                        ActionPlans.Line.ClearLines(lineRenderer),
                                        new FuncIntervalAction(() => _princessComponent.PlayReSpinSound(), true),
                                        ActionPlans.Spin.SpinStart(engine, config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration));
        }

        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            var line = new AnimationLinesDataItem();
            foreach (var index in winLine.IconsIndexes)
            {
                // Icon indexes are flattened row by row. With 5 reels, index 7 gives reel 7 % 5 =
                // 2 and row 7 / 5 = 1.
                var reelIndex = index % reelCount;
                var iconIndexInReel = index / reelCount;
                var iconIndex = viewReels[reelIndex][iconIndexInReel];
                var count = viewReels[reelIndex].Count;
                // An icon counts as wild only when it equals wildIconIndex and its reel holds
                // exactly WildSize icons. Those icons get false as the last IconIndex argument,
                // and all other icons get true.
                var isWildIcon = iconIndex == wildIconIndex && WildEnumerator.WildSize == count;
                line.IconsBatch.Add(new IconIndex(reelIndex, iconIndexInReel, iconIndex, !isWildIcon));
            }
            return line;
        }

        protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            // Before the first spin has started, no reel is reported.
            if (_firstEnter)
            {
                return false;
            }
            // After that, the result depends only on whether the reel's visible column contains
            // any wild icon index. The win lines and wild index arguments play no part.
            foreach (var icon in WildIcons)
            {
                if (viewReels[reel].Exists(item => icon.IconIndex == item))
                {
                    return true;
                }
            }
            return false;
        }

        protected override List<int> GetWildIndexes(int lineIndex, int lineCount)
        {
            // Returns 0, 1, 2, 3 whatever the line index and count.
            return Enumerable.Range(0, 4).ToList();
        }

        protected override bool CheckWinLinesEnabled(List<Line> winLines, List<List<int>> viewReels)
        {
            // A wild anywhere on the visible reels enables win lines without asking the base
            // class. Only a screen with no wild falls back to the base check.
            foreach (var icon in WildIcons)
            {
                for (var i = 0; i < viewReels.Count; i++)
                {
                    if (viewReels[i].Exists(item => icon.IconIndex == item))
                    {
                        return true;
                    }
                }
            }
            return base.CheckWinLinesEnabled(winLines, viewReels);
        }

        protected override List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
                                                                            AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var actions = base.MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
            // The princess group goes right after the first base action. If MakePrincessActions
            // returns nothing, the group is empty.
            actions.Insert(1, new ParallelInterval(MakePrincessActions(viewReels)));
            if (!_princessComponent.IsReSpin)
            {
                // This second insert at index 1 puts the sound stop ahead of the princess step.
                // Base [A, B] becomes [A, stopSound, princess, B], or [A, princess, B] during a
                // respin.
                actions.Insert(1, new FuncIntervalAction(() => _princessComponent.StopReSpinSound(), true));
            }
            return actions;
        }

        protected override List<AbstractIntervalAction> MakeCustomSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
                                                                                  AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var actions = base.MakeCustomSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
            // Same splice as MakeSequenceActions but after the first two base actions. The base
            // list must therefore hold at least two entries, or Insert throws.
            actions.Insert(2, new ParallelInterval(MakePrincessActions(viewReels)));
            if (!_princessComponent.IsReSpin)
            {
                actions.Insert(2, new FuncIntervalAction(() => _princessComponent.StopReSpinSound(), true));
            }
            return actions;
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
                                                                                       AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var actions = new List<AbstractIntervalAction>();
            actions.Add(new ParallelInterval(startWilds));
            // The line animation repeats while the line sound plays. The respin sound is stopped
            // in the same group whatever the value of IsReSpin.
            actions.Add(new ParallelInterval(new RepeatInterval(Slot74ActionPlans.Line.StartLineAnimations(_lineAnimationComponent, engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator), 0),
                                             Slot74ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator),
                                             new FuncIntervalAction(() => _princessComponent.StopReSpinSound(), true)));
            actions.Add(new ParallelInterval(stopWilds));
            if (!_firstEnter)
            {
                // The princess group goes between the wild start and the line group, and only
                // after the first spin has started.
                actions.Insert(1, new ParallelInterval(MakePrincessActions(viewReels)));
            }
            return actions;
        }

        private List<AbstractIntervalAction> MakePrincessActions(List<List<int>> viewReels)
        {
            var result = new List<AbstractIntervalAction>();
            // An empty list is returned when there is no princess component or the visible reels
            // need no big princess icon.
            if (_princessComponent != null && _princessComponent.IsBigPrincessIconNeed(viewReels))
            {
                result.Add(new FuncIntervalAction(() => _princessComponent.RunPrincessAnimation(viewReels), true));
                // The delay after the animation call gives the step the princess animation's
                // duration, so an enclosing sequence waits for it.
                result.Add(ActionPlans.Delay(_princessComponent.PrincessAnimationDuration()));
            }
            return result;
        }
    }
}
