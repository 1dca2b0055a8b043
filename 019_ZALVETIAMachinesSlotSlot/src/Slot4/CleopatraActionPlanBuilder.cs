/*
 * Builds the sound and animation plan for winning lines on this machine, and sets line-selection
 * state on footer buttons. CleopatraActionPlanBuilderComponent creates the builder from
 * MachineEnvironment values and stores it back there. The builder's line-sequence override runs
 * the start-wild actions, then the line animations alongside the sound sequence from
 * StartLineSound, then the stop-wild actions. StartLineSound turns each animation data entry into
 * play, wait and stop steps, taking each wait from blink, icon or wild animation durations.
 * CleopatraFooter keeps its line buttons in registration order and maps that order onto selected,
 * available and locked states.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using Evtero.Ext;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot4
{
    class CleopatraActionPlanBuilder : BaseActionPlanBuilder
    {
        public CleopatraActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        

        /// <summary>
        /// Returns three stages in list order: the start-wild actions together, then the line
        /// animations in parallel with the sound sequence, then the stop-wild actions together. The
        /// animation and the sound get the same blink duration, iterations, wild data and view, so
        /// the sound waits match the animations they go with.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds,
            int blinkIterations)
        {
            var output = new List<AbstractIntervalAction>();

            output.Add(new ParallelInterval(startWilds));
            output.Add(new ParallelInterval(
                new RepeatInterval(ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels,
                    wildActivator), 0),
                CleopatraActionPlans.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
            output.Add(new ParallelInterval(stopWilds));
            return output;
        } 
    }
    public class CleopatraActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        public override void ProcessEnvironment()
        {
            // Every argument is read from MachineEnvironment or the graphics parameters at this
            // point, so those values must already be set when ProcessEnvironment runs; the new
            // builder replaces whatever AbstractActionPlanBuilder held.
            var builder = new CleopatraActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator);
            MachineEnvironment.AbstractActionPlanBuilder = builder;
        }
    }
    
    public static class CleopatraActionPlans
    {
        /// <summary>
        /// Entry 0 gives the general win sound, added only if it has lines. Each later entry gives
        /// one icon sound, with its wait taken from that entry's animations. When nothing is added,
        /// an EmptyIntervalAction is returned instead of an empty sequence.
        /// </summary>
        public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData animationData, string animation,
                                                   float blinkDuration, int blinkIterations, IReelSoundModel sounds, List<IconDescr> wildIcons,
                                                   IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
        {
            var output = new List<AbstractIntervalAction>();
            if (animationData[0].LinesBatch.Count != 0)
            {
                // The Blink action is built only to read its length, which is the win-sound wait
                // unless a wild duration replaces it.
                var winSoundDuration = ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).DurationInMilliseconds;
                if (wildActivator != null && animationData[0].Wilds.Count > 0)
                {
                    // Takes the first icon in the batch whose DrawableIndex matches a configured
                    // wild; its reel, line and enumerated wild index select the cycle animation
                    // whose duration replaces the blink length.
                    var firstWildIcon = animationData[0].IconsBatch.FindAll(p =>
                            wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex))
                        .FirstOrDefault();
                    if (firstWildIcon != null)
                    {
                        winSoundDuration = wildActivator.AnimationDuration(firstWildIcon.Reel, firstWildIcon.Line,
                            wildEnumerator.GetIconIndex(firstWildIcon.DrawableIndex, firstWildIcon.Reel, viewReels), WildActivator.CycleAnimation);
                    }
                }


                output.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
                output.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));
                output.Add(ActionPlans.Delay(winSoundDuration));
                output.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));
            }

            for (int i = 1; i < animationData.Count; i++)
            {
                var maxDuration = 0f;
                int iconIndex = -1;
                foreach (var icon in animationData[i].IconsBatch)
                {
                    if (icon.IsAnimated)
                    {
                        // Only animated icons are looked up; the longest action stored under the
                        // animation name among their entities becomes the wait.
                        var entity = engine.IconModel.Icon(icon.DrawableIndex, true, icon.Reel);
                        if (entity != null && entity.GetActions().TryGetValue(animation, out var action))
                        {
                            if (action.DurationInMilliseconds > maxDuration) maxDuration = action.DurationInMilliseconds;
                        }

                        // The inner loop keeps the last wild icon in the batch, and the wait is
                        // assigned rather than compared, using the wild cycle duration at the
                        // current icon's reel and line, so the value left after the loop comes
                        // from the last animated icon processed.
                        if (animationData[i].Wilds.Count > 0 && wildActivator != null)
                        {
                            int drawableIndex = -1;
                            foreach (var wildIcon in animationData[i].IconsBatch
                                         .Where(batchIcon => wildIcons.Any(wild => wild.IconIndex == batchIcon.DrawableIndex)))
                            {
                                drawableIndex = wildIcon.DrawableIndex;

                            }
                            if (drawableIndex != -1)
                            {
                                var wildIndex = wildEnumerator.GetIconIndex(drawableIndex, icon.Reel, viewReels);
                                maxDuration =
                                    wildActivator.AnimationDuration(icon.Reel, icon.Line, wildIndex,
                                        WildActivator.CycleAnimation);
                            }
                        }
                        // The sound icon is the first animated icon that is not a wild, or whose
                        // DrawableIndex is 2; if none matches, the first icon in the batch is
                        // used.
                        if (iconIndex == -1 &&
                            (!wildIcons.Any(wildIcon => wildIcon.IconIndex == icon.DrawableIndex) || icon.DrawableIndex == 2))
                        {
                            iconIndex = icon.DrawableIndex;
                        }
                    }
                }

                if (iconIndex == -1 && animationData[i].IconsBatch.Count > 0)
                {
                    iconIndex = animationData[i].IconsBatch.First().DrawableIndex;
                }

                // Fallback when no animation length was found: blinkDuration 250 and
                // blinkIterations 3 give 2 * 250 * 3 = 1500.
                if (maxDuration == 0)
                {
                    maxDuration = 2 * blinkDuration * blinkIterations;
                }

                var sound = engine.IconModel.GetIconSound(iconIndex);
                output.Add(ActionPlans.Sounds.Play(sound));
                output.Add(ActionPlans.Delay(maxDuration));
                output.Add(ActionPlans.Sounds.Stop(sound));
            }

            if (output.Count > 0)
            {
                return new SequenceInterval(output);
            }

            return new EmptyIntervalAction();
        }

    }

    class CleopatraFooter : SpinStopFooter
    {
        private readonly List<WidgetNode> _lineButtons = new List<WidgetNode>();
        
        public CleopatraFooter(bool autoSpinEnabled, IEventAggregator eventAggregator) : base(autoSpinEnabled, eventAggregator)
        {
        }

        /// <summary>
        /// Registration order sets the button's index in UpdateLineButtons, and the button also
        /// joins the base footer's controls.
        /// </summary>
        public void RegisterLineButton(WidgetNode lineBtn)
        {
            _lineButtons.Add(lineBtn);
            _controls.Add(lineBtn);
        }
        /// <summary>
        /// Buttons below selectedLinesCount get up_1, those at or past avalableLinesCount get lock,
        /// and the rest get up_2; the selected test is checked first, so it wins when both apply.
        /// With 9 buttons, 3 selected and 5 available, indexes 0-2 get up_1, 3-4 get up_2 and 5-8
        /// get lock. Each button is left enabled.
        /// </summary>
        public void UpdateLineButtons(int selectedLinesCount, int avalableLinesCount)
        {
            for (int i = 0; i < _lineButtons.Count; i++)
            {
                if (i < selectedLinesCount)
                {
                    _lineButtons[i].PostStateMachineEvent("up_1");
                    _lineButtons[i].Disabled = false;
                }
                else if(i >= avalableLinesCount)
                {
                    _lineButtons[i].PostStateMachineEvent("lock");
                    _lineButtons[i].Disabled = false;
                }
                else
                {
                    _lineButtons[i].PostStateMachineEvent("up_2");
                    _lineButtons[i].Disabled = false;
                }
            }
        }
    }
}
