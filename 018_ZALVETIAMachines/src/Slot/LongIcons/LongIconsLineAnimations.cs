/*
 * Builds one sequential animation plan that shows winning lines batch by batch. Batch 0 of
 * animationData only draws its lines and blinks. Each later batch starts the "repeated" animation
 * on its animated icons, draws its lines, and blinks for a time taken from icon or wild animation
 * durations. It then stops the icon animations and clears the lines. Icons whose DrawableIndex is
 * in longIndexes get their row remapped first, through the caller's delegate or LongIconLineUtils.
 * A plan with no steps becomes an EmptyIntervalAction.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.LongIcons
{
    internal class LongIconsLineAnimations
    {
        /// <summary>
        /// The same action name starts and stops icon animations, so both calls must use this value
        /// to pair up.
        /// </summary>
        private static readonly string _repeated = "repeated";
        /// <summary>
        /// Length used for a long icon whose index is in longIndexes but has no matching entry in
        /// longIcons.
        /// </summary>
        private const int MIN_LONG_ICON_LENGTH = 2;

        public static AbstractIntervalAction StartLineAnimations(ReelEngine engine,
            IReelsLinesObject renderer,
            AnimationLinesData animationData,
            string animation,
            float blinkDuration,
            int blinkIterations,
            List<IconDescr> wildIcons,
            List<List<int>> viewReels,
            IReelAnimationActivator wildActivator,
            List<int> longIndexes,
            List<IconDescr> longIcons,
            System.Func<IconIndex, int, int, int, List<int>, int> getCorrectLongIconLine = null)
        {
            // maxDuration is still 0 when batch 0 is handled, so the first batch always gets the
            // untimed blinkAction.
            var maxDuration = 0f;
            var blinkAction = ActionPlans.Line.Blink(renderer, blinkDuration, blinkIterations);
            var sequence = new List<AbstractIntervalAction>();

            // animationData[0] is read without a count check, so callers must pass at least one
            // batch; batch 0 starts no icon animations.
            if (animationData[0].LinesBatch.Count > 0)
            {
                sequence.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));
                sequence.Add(maxDuration > 0
                    ? new TimedIntervalAction(blinkAction, maxDuration)
                    : blinkAction);
            }

            for (var lineIndex = 1; lineIndex < animationData.Count; lineIndex++)
            {
                // Reset per batch so one batch's durations do not stretch the next batch's blink.
                maxDuration = 0;
                foreach (var iconIndex in animationData[lineIndex].IconsBatch)
                {
                    if (iconIndex.IsAnimated)
                    {
                        var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel);
                        AbstractIntervalAction action;

                        // Keeps the longest duration of the named animation among the batch's
                        // animated icons.
                        if ((icon != null)
                            && (icon.GetActions().TryGetValue(animation, out action))
                            && (action.DurationInMilliseconds > maxDuration))
                        {
                            maxDuration = action.DurationInMilliseconds;
                        }
                        // For every animated icon, the wild cycle duration replaces maxDuration
                        // outright rather than being compared with it, so the last assignment
                        // wins. It uses the first icon in the batch whose DrawableIndex is a wild
                        // icon index, paired with the current icon's reel.
                        if (animationData[lineIndex].Wilds.Count > 0 && wildActivator != null)
                        {
                            var wildIcon = animationData[lineIndex].IconsBatch.FindAll(p => { return wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex); }).FirstOrDefault();
                            if (wildIcon != null)
                            {
                                maxDuration = wildActivator.AnimationDuration(iconIndex.Reel,
                                    wildIcon.Line,
                                    wildIcon.DrawableIndex,
                                    WildActivator.CycleAnimation);
                            }
                        }
                        // The line is rewritten on the IconIndex object itself. The stop actions
                        // built later in this batch read iconIndex.Line, so they target the
                        // corrected row too.
                        if (longIndexes.Contains(iconIndex.DrawableIndex))
                        {
                            var reel = viewReels[iconIndex.Reel];
                            var length = MIN_LONG_ICON_LENGTH;

                            foreach (var icon2 in longIcons)
                            {
                                if (icon2.IconIndex == iconIndex.DrawableIndex)
                                {
                                    length = icon2.Length;
                                    break;
                                }
                            }

                            iconIndex.Line = getCorrectLongIconLine != null 
                                ? getCorrectLongIconLine(iconIndex, iconIndex.DrawableIndex, iconIndex.Line, length, reel) 
                                : LongIconLineUtils.GetCorrectLongIconLine(iconIndex.DrawableIndex, iconIndex.Line, length, reel);
                        }
                        // Only animated icons get a start action, but every icon in the batch gets
                        // a stop action.
                        sequence.Add(ActionPlans.Line.StartAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, _repeated));
                    }
                    else
                    {
                        // Non-animated icons start nothing. With a wild activator, though, their
                        // cycle duration still overwrites maxDuration.
                        if (wildActivator != null)
                        {
                            maxDuration = wildActivator.AnimationDuration(iconIndex.Reel,
                                iconIndex.Line,
                                iconIndex.DrawableIndex,
                                WildActivator.CycleAnimation);
                        }
                    }
                }
                // Fixed order per batch: draw lines, blink timed to maxDuration, stop icon
                // animations, clear lines.
                sequence.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[lineIndex].LinesBatch));
                sequence.Add(maxDuration > 0 ?
                    new TimedIntervalAction(blinkAction, maxDuration) :
                    blinkAction);

                sequence.AddRange(
                    animationData[lineIndex].IconsBatch.Select(iconIndex =>
                        ActionPlans.Line.StopAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, _repeated)));

                sequence.Add(ActionPlans.Line.ClearLines(renderer));
            }
            return (sequence.Count <= 0) ? new EmptyIntervalAction() : new SequenceInterval(sequence);
        }
    }
}
