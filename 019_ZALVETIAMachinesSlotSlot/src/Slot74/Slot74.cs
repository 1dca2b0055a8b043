/*
 * Installs a Slot74 action plan builder into the machine environment and provides static builders
 * for the win-line presentation: one sequence of visual actions and one sequence of sounds. Both
 * read AnimationLinesData where entry 0 holds every winning line together and each later entry
 * holds one line's icons, with entry i paired to line i-1 of entry 0's LinesBatch. The visual plan
 * draws all lines with a blink, then for each line swaps wild cycle animations, starts "repeated"
 * icon animations, plays the line animation, blinks and stops those icon animations. The sound
 * plan walks the same entries and uses delays sized to the visual steps. Durations are read while
 * the plan is built, while the wild Start and Stop calls inside FuncIntervalAction lambdas run
 * only when the sequence plays.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Evtero.Tools;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot74
{
    /// <summary>
    /// Environment component whose only work is creating the Slot74 builder, passing it the two
    /// Slot74 components given at construction.
    /// </summary>
    internal class Slot74ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private Slot74PrincessComponent _princessComponent;
        private Slot74LineAnimationComponent _lineAnimationComponent;

        public Slot74ActionPlanBuilderComponent(Slot74PrincessComponent princessComponent, Slot74LineAnimationComponent lineAnimationComponent)
        {
            _princessComponent = princessComponent;
            _lineAnimationComponent = lineAnimationComponent;
        }


        /// <summary>
        /// Reads the reel engine, line model and renderer, animation name and activators from
        /// MachineEnvironment, so those must already be set when this runs; the wild icon list and
        /// enumerator come from _graphicsSlotParams.
        /// </summary>
        public override void ProcessEnvironment()
        {
            // Replaces any builder already assigned to AbstractActionPlanBuilder.
            MachineEnvironment.AbstractActionPlanBuilder = new Slot74ActionPlanBuilder(MachineEnvironment.ReelEngine,
                                                                                       MachineEnvironment.LineModel,
                                                                                       MachineEnvironment.LineRenderObject,
                                                                                       MachineEnvironment.AnimationName,
                                                                                       MachineEnvironment.AnticipatorActivator,
                                                                                       MachineEnvironment.WildActivator,
                                                                                       MachineEnvironment.FeatureActivator,
                                                                                       _graphicsSlotParams.WildIcons,
                                                                                       _graphicsSlotParams.WildEnumerator,
                                                                                       _princessComponent,
                                                                                       _lineAnimationComponent);
        }
    }

    public static class Slot74ActionPlans
    {
        public static class Line
        {
            /// <summary>
            /// Builds one sequence: an all-lines step from entry 0, then one step per later entry.
            /// Returns an EmptyIntervalAction of zero length when nothing was added, for example
            /// when entry 0 has no lines and there is only one entry. animationData must hold at
            /// least one entry, because entry 0 is read unconditionally.
            /// </summary>
            public static AbstractIntervalAction StartLineAnimations(Slot74LineAnimationComponent lineAnimationComponent, ReelEngine engine, IReelsLinesObject renderer, AnimationLinesData animationData, string animation, float blinkDuration, int blinkIterations, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
            {
                // Holds the blink length override for the step being built; zero means the plain
                // blink is used.
                var acceptAnimationDuration = 0f;
                // A single blink instance is built once and added to the sequence at every step,
                // directly or wrapped in a TimedIntervalAction.
                var blinkAnimation = ActionPlans.Line.Blink(renderer, blinkDuration, blinkIterations);
                var initialActions = new List<AbstractIntervalAction>();
                // The all-lines step is skipped entirely when entry 0 has no lines.
                if (animationData[0].LinesBatch.Count > 0)
                {
                    initialActions.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));
                    // Wild handling needs both an activator and at least one wild reel in entry 0;
                    // without them the blink runs at its own length.
                    if (wildActivator != null && animationData[0].Wilds.Count > 0)
                    {
                        IconIndex icon = null;
                        // Takes the first icon in the batch whose drawable index is listed in
                        // wildIcons; only that icon sets the blink length.
                        foreach (var iconBatch in animationData[0].IconsBatch)
                        {
                            if (wildIcons.Any(p => p.IconIndex == iconBatch.DrawableIndex))
                            {
                                icon = iconBatch;
                                break;
                            }
                        }
                        if (icon != null)
                        {
                            // Asked now, during planning, so the blink below can be timed to the
                            // cycle animation of that first wild.
                            acceptAnimationDuration = wildActivator.AnimationDuration(icon.Reel, icon.Line, icon.DrawableIndex, WildActivator.CycleAnimation);
                        }
                        // The starts are deferred into a lambda, so they fire when the sequence
                        // reaches this step, just after the lines are added to the renderer.
                        initialActions.Add(new FuncIntervalAction(() =>
                        {
                            for (int wildIndex = 0; wildIndex < animationData[0].Wilds.Count; ++wildIndex)
                            {
                                var wild = animationData[0].Wilds[wildIndex];//reel index
                                // Every icon of the batch on a wild reel gets a start, not only
                                // the wild icons themselves.
                                var targetIcons = animationData[0].IconsBatch.FindAll(p => p.Reel == wild);
                                foreach (var iconIndex in targetIcons)
                                {
                                    var viewReelsCount = viewReels[iconIndex.Reel].Count;
                                    // Counts how many cells in a row from the start cell on the
                                    // icon's reel hold the icon's drawable index.
                                    var position = viewReels[iconIndex.Reel].GetRange(iconIndex.Line, viewReelsCount - iconIndex.Line).TakeWhile(p => p == iconIndex.DrawableIndex).ToList().Count();
                                    var wildPosition = wildEnumerator.GetIconPosition(iconIndex.Line, position);
                                    var wildIndexPosition = wildEnumerator.GetIconIndex(iconIndex.DrawableIndex, iconIndex.Reel, viewReels);
                                    wildActivator.Start(iconIndex.Reel, wildPosition, wildIndexPosition, WildActivator.CycleAnimation);
                                }
                            }
                        }, true));
                    }
                    // With a known wild duration the shared blink is wrapped in a
                    // TimedIntervalAction with that duration; otherwise the blink is added as is.
                    initialActions.Add(acceptAnimationDuration > 0 ? new TimedIntervalAction(blinkAnimation, acceptAnimationDuration) : blinkAnimation);
                }

                // Entry i shows one line, with its icons in entry i and its line in entry 0's
                // LinesBatch at i-1, so entry 0 needs at least Count-1 lines.
                for (var i = 1; i < animationData.Count; ++i)
                    {
                        // Reset per line so a previous line's length never carries over.
                        acceptAnimationDuration = 0;
                        // Stop and start actions for wilds that leave or enter between entry i-1
                        // and entry i come before this line's own steps.
                        BuildWildActions(initialActions, animationData, wildIcons, wildEnumerator, viewReels, i, wildActivator);
                        foreach (var iconIndex in animationData[i].IconsBatch)
                        {
                            if (iconIndex.IsAnimated)
                            {
                                // The icon model's node for the drawable index supplies the length
                                // of the named animation, when it has one.
                                var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true) as ControlNode;

                                AbstractAction iconAction;
                                if (icon != null && icon.Actions.TryGetValue(animation, out iconAction))
                                {
                                    var intervalAction = iconAction as AbstractIntervalAction;
                                    // Among animated icons the longest animation wins, but the
                                    // wild and non-wild branches below assign instead of
                                    // comparing, so a later icon can replace a longer value.
                                    if (intervalAction.DurationInMilliseconds > acceptAnimationDuration)
                                        acceptAnimationDuration = intervalAction.DurationInMilliseconds;
                                }
                                if (animationData[i].Wilds.Count > 0 && wildActivator != null)
                                {
                                    // When the line has wild reels, the first wild icon in the
                                    // batch sets the length, overriding the icon maximum.
                                    var wildIcon = animationData[i].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                                    if (wildIcon != null)
                                        acceptAnimationDuration = wildActivator.AnimationDuration(wildIcon.Reel, wildIcon.Line, wildIcon.DrawableIndex, WildActivator.CycleAnimation);
                                }
                                // Each animated icon starts "repeated"; it is stopped again after
                                // the blink by the loop at the end of this step.
                                initialActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, iconIndex.Reel,
                                    iconIndex.Line, "repeated"));
                            }
                            else if (wildActivator != null)
                                acceptAnimationDuration = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, iconIndex.DrawableIndex, WildActivator.CycleAnimation);
                        }
                        // The all-lines drawing from step 0 or the previous line is cleared before
                        // this line's animation is added.
                        initialActions.Add(ActionPlans.Line.ClearLines(renderer));
                        // The line animation comes from Slot74LineAnimationComponent, from this
                        // entry's icons and the matching line of entry 0.
                        initialActions.Add(lineAnimationComponent.CreateLineAnimation(animationData[i].IconsBatch,
                        animationData[0].LinesBatch[i - 1]));
                        // Same timing choice as the all-lines step: a positive length wraps the
                        // shared blink, zero uses it directly.
                        initialActions.Add(acceptAnimationDuration > 0 ? new TimedIntervalAction(blinkAnimation, acceptAnimationDuration) : blinkAnimation);

                        // Stops "repeated" on every icon in the batch, including icons that were
                        // never started because they are not animated.
                        foreach (var iconIndex in animationData[i].IconsBatch)
                        {
                            initialActions.Add(ActionPlans.Line.StopAnimationOnIcon(engine, iconIndex.Reel,
                                iconIndex.Line, "repeated"));
                        }
                }
                if (initialActions.Count > 0)
                    return new SequenceInterval(initialActions);
                return new EmptyIntervalAction(0);
            }
            /// <summary>
            /// Compares entry index-1 with entry index and appends Stop actions for wilds present
            /// only in the earlier entry, then Start actions for wilds present only in the later
            /// one. Icons present in both keep running untouched. animationDataIndex must be at
            /// least 1. Both differences depend on IconIndex's equality and hash.
            /// </summary>
            private static void BuildWildActions(List<AbstractIntervalAction> actions, AnimationLinesData animationData, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, int animationDataIndex, IReelAnimationActivator wildActivator = null)
            {
                // Two copies are needed because each set is reduced by the other's original
                // contents.
                HashSet<IconIndex> iconOne = new HashSet<IconIndex>(animationData[animationDataIndex - 1].IconsBatch);
                HashSet<IconIndex> iconTwo = new HashSet<IconIndex>(animationData[animationDataIndex].IconsBatch);
                // After this, iconOne holds only icons of the previous line that the current line
                // lacks; these are the wilds to stop.
                iconOne.ExceptWith(iconTwo);
                // Removes from the current line's set every icon it shares with the previous line,
                // so the loop below starts only wilds that are new in the current line.
                iconTwo.ExceptWith(animationData[animationDataIndex - 1].IconsBatch);
                // Icons whose drawable index is not in wildIcons, or any icon when there is no
                // activator, produce no action.
                foreach (var wild in iconOne)
                {
                    int iconIndex = wild.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                    {
                        var reel = wild.Reel;
                        var position = wild.Line;
                        var viewReelsCount = viewReels[reel].Count;
                        var wildDrawableIndex = wild.DrawableIndex;
                        var icon = viewReels[reel].GetRange(position, viewReelsCount-position).TakeWhile(p => p == wildDrawableIndex).Count();

                        // Reel, position and index are captured into locals now, so each lambda
                        // uses the values from planning time.
                        var wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        var wildPosition = wildEnumerator.GetIconPosition(position, icon);
                        var wildPredecessor = position > 0 ? position - 1 : position;

                        // if icon on previous line is wild - we should use its upper position
                        if (wildPredecessor != position && viewReels[reel][wildPredecessor] == wild.DrawableIndex)
                        {
                            // Scans upward from the icon while cells still match, so the top of
                            // the contiguous wild run wins. For [9, 3, 9, 9] with position 3, it
                            // picks row 2.
                            for (int i = position; i >= 0; --i)
                            {
                                if (viewReels[reel][i] != wild.DrawableIndex)
                                    break;
                                // The run length stays the one counted from the icon's own cell
                                // even when the position moves to the top of the run.
                                wildPosition = wildEnumerator.GetIconPosition(i, icon);
                            }
                        }

                        // The true argument here differs from the false given to the start actions
                        // below.
                        actions.Add(new FuncIntervalAction(() =>
                        {
                            wildActivator.Stop(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                        }, true));
                    }
                }
                    // Icons that appear only in the current line; their handling mirrors the stop
                    // loop, ending in Start instead of Stop.
                    foreach (var wild in iconTwo)
                {
                    int iconIndex = wild.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                    {
                        var reel = wild.Reel;
                        var position = wild.Line;
                        var viewReelsCount = viewReels[reel].Count;
                        var wildDrawableIndex = wild.DrawableIndex;
                        var icon = viewReels[reel].GetRange(position, viewReelsCount - position).TakeWhile(p => p == wildDrawableIndex).Count();

                        var wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        var wildPosition = wildEnumerator.GetIconPosition(position, icon);
                        var wildPredecessor = position > 0 ? position - 1 : position;

                        // if icon on previous line is wild - we should use its upper position
                        if (wildPredecessor != position && viewReels[reel][wildPredecessor] == wild.DrawableIndex)
                        {
                            // Same upward scan as in the stop loop, so a start and its later stop
                            // for the same run resolve to the same top position.
                            for (int i = position; i >= 0; --i)
                            {
                                if (viewReels[reel][i] != wild.DrawableIndex)
                                    break;
                                wildPosition = wildEnumerator.GetIconPosition(i, icon);
                            }
                        }

                        actions.Add(new FuncIntervalAction(() =>
                        {
                            wildActivator.Start(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                        }, false));
                    }
                }
            }
        }
        public static class Sounds
        {
            /// <summary>
            /// Builds the sound sequence that runs alongside StartLineAnimations: a win sound for
            /// the all-lines step, then one icon sound per later entry, each held for a delay.
            /// Returns a zero-length EmptyIntervalAction when no step was added.
            /// </summary>
            public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData animationData, string animation, float blinkDuration, int blinkIterations, IReelSoundModel sounds, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
            {
                var initialActions = new List<AbstractIntervalAction>();
                // As in the visual plan, the all-lines sound is skipped when entry 0 has no lines.
                if (animationData[0].LinesBatch.Count != 0)
                {
                    // A blink with no renderer is built only to read its length, so the delay
                    // matches the visual blink.
                    var predictedBlinkDuration = ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).DurationInMilliseconds;
                    // The first wild icon's cycle length replaces the blink length, as the
                    // TimedIntervalAction does on the visual side.
                    if (wildActivator != null && animationData[0].Wilds.Count > 0)
                    {
                        var icon = animationData[0].IconsBatch.FindAll(p =>
                                        wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                        if (icon != null)
                        {
                            predictedBlinkDuration = wildActivator.AnimationDuration(icon.Reel, icon.Line, icon.DrawableIndex,
                                    WildActivator.CycleAnimation);
                        }
                    }
                    // The spin start sound is stopped first, so it does not overlap the win sound.
                    initialActions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
                    initialActions.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));
                    // The win sound plays for the predicted blink length, then stops.
                    initialActions.Add(ActionPlans.Delay(predictedBlinkDuration));
                    initialActions.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));
                }

                // One sound step per line entry, in the same order as the visual steps.
                for (var i = 1; i < animationData.Count; ++i)
                {
                    // Longest named animation among animated icons; zero when none is found.
                    var iconDuration = 0f;
                    // Drawable index whose sound is played for this line; -1 until one is picked.
                    var resultIcon = -1;
                    foreach (var iconIndex in animationData[i].IconsBatch)
                    {
                        if (iconIndex.IsAnimated)
                        {
                            var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true) as ControlNode;
                            AbstractAction iconAction;
                            if (icon != null && icon.Actions.TryGetValue(animation, out iconAction))
                            {
                                var intervalAction = iconAction as AbstractIntervalAction;
                                if (intervalAction.DurationInMilliseconds > iconDuration)
                                    iconDuration = intervalAction.DurationInMilliseconds;
                            }
                            // With wild reels on the line, the length is replaced by the wild
                            // cycle length, computed again for each animated icon.
                            if (animationData[i].Wilds.Count > 0 && wildActivator != null)
                            {
                                var iconWildIndex = -1;
                                // After this loop iconWildIndex holds the last wild icon's
                                // drawable index in the batch, or -1 if there is none.
                                foreach (var icons in animationData[i].IconsBatch.Where(batchIcon => wildIcons.Any(wild => wild.IconIndex == batchIcon.DrawableIndex)))
                                {
                                    iconWildIndex = icons.DrawableIndex;
                                }
                                if (iconWildIndex != -1)
                                {
                                    // Unlike the visual plan, the activator gets the enumerator's
                                    // wild index for the current icon's reel and line, not the
                                    // drawable index.
                                    var wildindex = wildEnumerator.GetIconIndex(iconWildIndex, iconIndex.Reel, viewReels);
                                    iconDuration = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, wildindex, WildActivator.CycleAnimation);
                                    
                                }
                            }
                            // Only the first qualifying animated icon is picked; later icons
                            // cannot change the choice.
                            if(resultIcon == -1)
                            {
                                // Wild icons are passed over, except a drawable index of 2, which
                                // qualifies even if listed as wild.
                                if (!wildIcons.Any(wildIcon => wildIcon.IconIndex == iconIndex.DrawableIndex) || iconIndex.DrawableIndex == 2)
                                      resultIcon = iconIndex.DrawableIndex;
                            }
                        }
                    }
                    // Without a qualifying animated icon the first icon of the batch supplies the
                    // sound; resultIcon stays -1 only when the batch is empty.
                    if (resultIcon == -1 && animationData[i].IconsBatch.Count > 0)
                        resultIcon = animationData[i].IconsBatch.First().DrawableIndex;
                    // The same sound handle is played and later stopped, so the stop targets this
                    // line's sound.
                    var stopSound = engine.IconModel.GetIconSound(resultIcon);
                    initialActions.Add(ActionPlans.Sounds.Play(stopSound));
                    // Waits the static length from GetLineActionDuration, matching the line
                    // animation step that precedes the blink on the visual side.
                    initialActions.Add(ActionPlans.Delay(ZALVETIA.Machines.Slot.Slot.Slot74.Slot74LineAnimationComponent.GetLineActionDuration()));
                    // Adds the icon or wild duration, or the plain blink duration when neither is
                    // known, so the sound stops when this line's visual blink ends.
                    initialActions.Add(ActionPlans.Delay(iconDuration > 0 ? iconDuration : ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).DurationInMilliseconds));
                    initialActions.Add(ActionPlans.Sounds.Stop(stopSound));
                }
                // Empty when entry 0 has no lines and there are no later entries.
                if (initialActions.Count > 0)
                    return new SequenceInterval(initialActions);
                return new EmptyIntervalAction(0);
            }
        }
    }
}
