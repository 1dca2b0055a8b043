/*
 * Builds the timed action plans that the reels, win lines, wild animations and sounds play
 * through: spin start, the repeating win-line cycle and the auto-spin win display. The base
 * builder calls the overrides here, and they return nested sequence, parallel and repeat intervals
 * made of small function actions. Positions and durations are worked out while the plan is built,
 * but the activator Start and Stop calls run only when the plan plays. StartLineAnimations and
 * StartLineSound walk the same AnimationLinesData stage by stage and are run side by side, one
 * drawing lines and icon or wild animations, the other playing matching sounds. The _firstEnter
 * flag, cleared by BuildStartSpinPlan, keeps ContainsReel returning false until the first spin
 * plan has been built.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.ReelsSceneObjects;


using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    class Slot86ActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Read only for SlotStateListener.IsReSpins, which picks how the start-spin sound is
        /// handled.
        /// </summary>
        GraphicsSlotGame <ReelsEngine.BaseGame.BaseReelsGame> _currentSlot;
        /// <summary>
        /// Stays true until BuildStartSpinPlan runs for the first time, and while it is true
        /// ContainsReel answers false for every reel.
        /// </summary>
        bool _firstEnter = true;
        /// <summary>
        /// Passes all shared collaborators to the base builder and keeps only the slot reference
        /// for itself.
        /// </summary>
        public Slot86ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> currentSlot) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _currentSlot = currentSlot;
        }
        /// <summary>
        /// Stops the wilds and anticipation animations left over from the last spin, clears the
        /// drawn lines, sets up the start-spin sound and then starts the reels. These steps run in
        /// that order.
        /// </summary>
        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // Cleared on every call, so any later ContainsReel check goes on to its wild tests.
            _firstEnter = false;
            // During re-spins the start-spin sound is faded or stopped, so it is not restarted.
            // Otherwise it is started as a loop, which StartLineSound later stops when a win is
            // shown.
            var fadeStopPlan = _currentSlot.SlotStateListener.IsReSpins
                ? Sounds.FadeStop(sounds.GetStartSpinSound())
                : Sounds.PlayLooping(sounds.GetStartSpinSound());

            // The spin itself comes last, so the reels start only after the previous spin's wilds,
            // anticipators and lines are gone.
            return new SequenceInterval(
                BuildStopWildPlan(),
                BuildStopAnticipatorAnimations(anticipatorConfig),
                ActionPlans.Line.ClearLines(lineRenderer),
                fadeStopPlan,
                Spin.SpinStart(engine, config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration)
                );
        }

        /// <summary>
        /// Returns true when id1 and id2 each appear somewhere on the visible reels, even on
        /// different reels. Every reel is scanned, and an empty view gives false.
        /// </summary>
        bool IsIconsTogether(List<List<int>> viewReels, int id1, int id2)
        {
            bool found1 = false;
            bool found2 = false;
            for (int i = 0; i < viewReels.Count; i++)
            {
                // The flags only ever turn on, so a match on an earlier reel is kept while the
                // later reels are checked.
                found1 = found1 || viewReels[i].Contains(id1);
                found2 = found2 || viewReels[i].Contains(id2);
            }

            return found1 && found2;
        }

        /// <summary>
        /// Adds actions to the shared start and stop lists for one wild on one line. It adds
        /// nothing at all unless the activator is a Slot86WildActivator, because the volume calls
        /// need that type.
        /// </summary>
        protected override void InsertWildAnimations(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item, int closureReel, int wildPosition, int wildIndex, int lineIndex)
        {
            var slot86ActionPlan = wildActivator as Slot86WildActivator;
            if (slot86ActionPlan == null) return;
            
            bool needSetIconSoundVolume = false;

            // The icon sound is muted only for wild index 2, and only while both ids 2 and 14 are
            // on screen.
            if(wildIndex == 2)
            {
                needSetIconSoundVolume = IsIconsTogether(viewReels, 2, 14); //2,14 - basic wild id
            }

            // The start list runs in this order: start the wild, mute if needed, wait out the
            // wild's animation duration, then start the additional wild animation.
            startWilds.Add(new FuncIntervalAction(() =>
            {
                wildActivator.Start(closureReel, wildPosition, wildIndex, lineIndex);
            }, true));

            if(needSetIconSoundVolume)
            {
                startWilds.Add(new FuncIntervalAction(() =>
                {
                    slot86ActionPlan.SetIconSoundVolume(closureReel, wildPosition, wildIndex, lineIndex, 0f);
                }, true));
            }
            

            // The wait uses the same reel, position, index and line as the Start call, so the next
            // step begins after this wild's animation length.
            startWilds.Add(Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex, lineIndex)));

            startWilds.Add(new FuncIntervalAction(() =>
            {
                StartAdditionalWildAnimation(viewReels);
            }, true));

            // The stop list mirrors the start list: the wild is stopped, then the volume is
            // brought back to 1 only if it was muted above.
            stopWilds.Add(new FuncIntervalAction(() =>
            {
                wildActivator.Stop(closureReel, wildPosition, wildIndex, lineIndex);
            }, true));

            if(needSetIconSoundVolume)
            {
                stopWilds.Add(new FuncIntervalAction(() =>
                {
                    slot86ActionPlan.SetIconSoundVolume(closureReel, wildPosition, wildIndex, lineIndex, 1f);
                }, true));
            }
        }

        /// <summary>
        /// Makes three phases that run one after another: every start-wild action at once, then the
        /// repeated line animation alongside the line sounds, then every stop-wild action at once.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var actionBatch = new List<AbstractIntervalAction>();
            actionBatch.Add(new ParallelInterval(startWilds));
            // The line animations are wrapped in a repeat while the sound plan is not. Both get
            // the same data, blink settings and wild helpers, so their stages line up.
            actionBatch.Add(new ParallelInterval(
                new RepeatInterval(
                    StartLineAnimations(
                        engine,
                        lineRenderer,
                        data, animationName,
                        config.BlinkDuration,
                        blinkIterations,
                        WildIcons, WildEnumerator, viewReels, wildActivator)),
                StartLineSound(
                        engine,
                        data, animationName,
                        config.BlinkDuration,
                        blinkIterations,
                        sounds,
                        WildIcons, WildEnumerator, viewReels, wildActivator)));
            actionBatch.Add(new ParallelInterval(stopWilds));
            return actionBatch;
        }


        /// <summary>
        /// Turns staged win data into one sequence. Stage 0 draws its lines, starts cycle
        /// animations for its wilds and blinks. Each later stage stops the wilds that left, starts
        /// the wilds that joined, starts the non-wild icon animations, draws and blinks its lines,
        /// then stops those animations and clears the lines. animationData must hold at least one
        /// item, because index 0 is read without a check.
        /// </summary>
        public static AbstractIntervalAction StartLineAnimations(ReelEngine engine, IReelsLinesObject renderer, AnimationLinesData animationData, string animation, float blinkDuration, int blinkIterations, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
        {
            var stateDuration = 0f;
            var blinkPlan = ActionPlans.Line.Blink(renderer, blinkDuration, blinkIterations);
            var actionBatch = new List<AbstractIntervalAction>();

            // Stage 0 does nothing when it has no lines, even if it lists wilds or icons.
            if (animationData[0].LinesBatch.Count > 0)
            {
                actionBatch.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));

                if (wildActivator != null && animationData[0].Wilds.Count > 0)
                {
                    IconIndex wildActivatedIcon = null;
                    // Only the first icon of the batch whose index is in wildIcons is used, and
                    // its cycle animation length becomes the length of the stage.
                    foreach (var icon in animationData[0].IconsBatch)
                    {
                        if (wildIcons.Any(p => p.IconIndex == icon.DrawableIndex)) //find wild, given that wild with icon index strictly equals id of the wild
                        {
                            wildActivatedIcon = icon;
                            break;
                        }
                    }

                    if (wildActivatedIcon != null)
                        stateDuration = wildActivator.AnimationDuration(wildActivatedIcon.Reel, wildActivatedIcon.Line, wildActivatedIcon.DrawableIndex, WildActivator.CycleAnimation);


                    // Deferred until the plan plays. The entries in Wilds are matched against icon
                    // reels, so every icon on those reels gets a cycle animation at its computed
                    // stack position.
                    actionBatch.Add(new FuncIntervalAction(() =>
                    {
                        for (int i = 0; i < animationData[0].Wilds.Count; i++)
                        {
                            var wild = animationData[0].Wilds[i];
                            var icons = new List<IconIndex>(animationData[0].IconsBatch.FindAll(p => p.Reel == wild));
                            foreach (var icon in icons)
                            {
                                var count = viewReels[icon.Reel].Count;
                                // Counts how many consecutive cells of viewReels[icon.Reel],
                                // starting at row icon.Line, hold this icon's drawable index.
                                var count1 = viewReels[icon.Reel].GetRange(icon.Line, count - icon.Line).ToList().TakeWhile(p => p == icon.DrawableIndex).ToList().Count();
                                var actualWildPos = wildEnumerator.GetIconPosition(icon.Line, count1);
                                var wildIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, icon.Reel, viewReels);
                                wildActivator.Start(icon.Reel, actualWildPos, wildIndex, WildActivator.CycleAnimation);
                            }

                        }
                    }, true));
                }

                // When a wild length was found, the blink is stretched or cut to that length.
                // Otherwise the blink runs for its own duration.
                actionBatch.Add((stateDuration > 0)
                    ? new TimedIntervalAction(blinkPlan, stateDuration)
                    : blinkPlan);
            }

            // Each later stage is compared with the one before it, so a wild that stays visible
            // from one stage to the next is neither stopped nor restarted.
            for (int ctr = 1; ctr < animationData.Count; ctr++)
            {
                stateDuration = 0;
                // The sets depend on how IconIndex defines equality, since HashSet and ExceptWith
                // use it.
                var deactivateContext = (IReadOnlyCollection<IconIndex>)animationData[ctr - 1].IconsBatch;
                var activateContext = (IReadOnlyCollection<IconIndex>)animationData[ctr].IconsBatch;
                var deactivatedIcons = new HashSet<IconIndex>(deactivateContext);
                var activatedIcons = new HashSet<IconIndex>(activateContext);
                //icons of the previous stage only, we deactivate them
                deactivatedIcons.ExceptWith(activateContext);
                //icons of this stage, we will activate them later
                activatedIcons.ExceptWith(deactivateContext);

                // Only icons found in wildIcons are handled here, and nothing happens without an
                // activator. Other icons that left are handled by the stop-animation loop of the
                // previous stage.
                foreach (var wild in deactivatedIcons)
                {
                    var wildIndex = wild.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == wildIndex) && wildActivator != null)
                    {
                        int reel = wild.Reel;
                        var line = wild.Line;
                        var count = viewReels[reel].Count;
                        var wildDrawableIndex = wild.DrawableIndex;
                        var count1 = viewReels[reel].GetRange(line, count - line).ToList().TakeWhile(p => p == wildDrawableIndex).ToList().Count();
                        var newWildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        var actualWildPos = wildEnumerator.GetIconPosition(line, count1);
                        var previousLine = line > 0 ? line - 1 : line;
                        if ((line != previousLine ? viewReels[reel][previousLine] : -1) == wildDrawableIndex)
                        {
                            // Walks upward while cells hold this index and keeps the last match,
                            // which is the top of the stack. It stops at a gap, so an unrelated
                            // copy higher up the reel does not count. Example: [14, 3, 14, 14] with
                            // line 3 gives position 2.
                            for (int position = line; position >= 0 && viewReels[reel][position] == wildDrawableIndex; position--)
                            {
                                if (viewReels[reel][position] == wildDrawableIndex)
                                    actualWildPos = wildEnumerator.GetIconPosition(position, count1);
                            }
                        }

                        // The Stop call uses the same position and index rules as the Start call
                        // below, so it hits the wild that a Start call began in an earlier stage.
                        actionBatch.Add(new FuncIntervalAction(() =>
                        {
                            wildActivator.Stop(reel, actualWildPos, newWildIndex, WildActivator.CycleAnimation);
                        }, true));
                    }
                }

                // Wilds new to this stage are started with the same position work as the stopped
                // ones, using the current view.
                foreach (var wild in activatedIcons)
                {
                    var wildIndex = wild.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == wildIndex) && wildActivator != null)
                    {
                        int reel = wild.Reel;
                        var line = wild.Line;
                        var count = viewReels[reel].Count;
                        var wildDrawableIndex = wild.DrawableIndex;
                        var count1 = viewReels[reel].GetRange(line, count - line).ToList().TakeWhile(p => p == wildDrawableIndex).ToList().Count();
                        var newWildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        var actualWildPos = wildEnumerator.GetIconPosition(line, count1);
                        var previousLine = line > 0 ? line - 1 : line;
                        if ((line != previousLine ? viewReels[reel][previousLine] : -1) == wildDrawableIndex)
                        {
                            for (int position = line; position >= 0 && viewReels[reel][position] == wildDrawableIndex; position--)
                            {
                                if (viewReels[reel][position] == wildDrawableIndex)
                                    actualWildPos = wildEnumerator.GetIconPosition(position, count1);
                            }
                        }

                        actionBatch.Add(new FuncIntervalAction(() =>
                        {
                            wildActivator.Start(reel, actualWildPos, newWildIndex, WildActivator.CycleAnimation);
                        }, false));
                    }
                }

                //we start animation of already existing icon
                foreach (var icon in animationData[ctr].IconsBatch)
                {
                    //this is why wilds abort animations of the already existing icons. we need this.
                    if (IsWild(icon.DrawableIndex) == false)
                    {
                        //if icon is animated and already animated - we know its duration and notify next cycle to wait for it to playdone
                        if (icon.IsAnimated)
                        {
                            // The longest named animation among the animated non-wild icons sets
                            // the length of the stage, as long as no wild overrides it below.
                            var view = engine.IconModel.Icon(icon.DrawableIndex, true, icon.Reel) as SceneObject;
                            AbstractAction action;
                            if (view != null && view.Actions.TryGetValue(animation, out action) && action is AbstractIntervalAction interval && interval.DurationInMilliseconds > stateDuration)
                                stateDuration = interval.DurationInMilliseconds;

                            // When the stage has wilds, the length is replaced, not maximised, by
                            // the first wild icon's cycle duration. For a non-animated icon the
                            // else branch likewise replaces it with that icon's own cycle
                            // duration, so the last assignment wins.
                            if (animationData[ctr].Wilds.Count > 0 && wildActivator != null)
                            {
                                IconIndex wildActivatedIcon = animationData[ctr].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                                if (wildActivatedIcon != null)
                                    stateDuration = wildActivator.AnimationDuration(wildActivatedIcon.Reel, wildActivatedIcon.Line, wildActivatedIcon.DrawableIndex, WildActivator.CycleAnimation);
                            }
                            // Animated non-wild icons play the "repeated" animation. Wild ids
                            // checked by IsWild are skipped here because the activator drives
                            // them.
                            actionBatch.Add(ActionPlans.Line.StartAnimationOnIcon(engine, icon.Reel, icon.Line, "repeated"));
                        }
                        else
                        {
                            //otherwise - remember of the icon existence so next cycle will wait for its final animation to playdone
                            if (wildActivator != null)
                                stateDuration = wildActivator.AnimationDuration(icon.Reel, icon.Line, icon.DrawableIndex, WildActivator.CycleAnimation);
                        }
                    }
                }

                //end this stage of sequence regardless any animation already is done or not.
                //we are no longer interested
                actionBatch.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[ctr].LinesBatch));
                // The new stage's lines are queued after the icon animations start, and the blink
                // takes the chosen length.
                actionBatch.Add(
                    (stateDuration > 0)
                        ? new TimedIntervalAction(blinkPlan, stateDuration)
                        : blinkPlan);
                //turn off animations of previously started icons so this stage remains cut -
                //animations will be ended and non-animated ones rolled away.
                foreach (var icon in animationData[ctr].IconsBatch)
                {
                    // This mirrors the start loop, so every "repeated" animation started in this
                    // stage is stopped before the lines are cleared.
                    if (IsWild(icon.DrawableIndex) == false)
                        actionBatch.Add(ActionPlans.Line.StopAnimationOnIcon(engine, icon.Reel, icon.Line, "repeated"));
                }

                // Clearing at the end of every stage means the next stage draws only its own
                // lines.
                actionBatch.Add(ActionPlans.Line.ClearLines(renderer));
            }

            // With no lines in stage 0 and only one stage, the batch is empty and a zero-length
            // empty action is returned instead.
            if (actionBatch.Count > 0)
                return new SequenceInterval(actionBatch);

            return new EmptyIntervalAction(0);
        }

        /// <summary>
        /// Builds the sound track for the same stages: the win sound for stage 0 and one icon sound
        /// for each later stage. Each sound is held for about as long as the matching visual stage.
        /// </summary>
        public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData animationData, string animation, float blinkDuration, int blinkIterations, IReelSoundModel sounds, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
        {
            // Fallback length when no real duration is known. Example: blinkDuration 0.5 and 3
            // iterations give 3.
            var stateDuration = blinkDuration * blinkIterations * 2;
            var actionBatch = new List<AbstractIntervalAction>();
            if (animationData[0].LinesBatch.Count != 0)
            {
                // A blink plan is built with no renderer only to read its duration, so this length
                // matches the visual blink of stage 0.
                var duration = ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).DurationInMilliseconds;

                // The first wild icon in the batch replaces the blink length with its cycle
                // duration, the same rule StartLineAnimations uses for stage 0.
                if (wildActivator != null && animationData[0].Wilds.Count > 0)
                {
                    IconIndex wildActivatedIcon = animationData[0].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();

                    if (wildActivatedIcon != null)
                        duration = wildActivator.AnimationDuration(wildActivatedIcon.Reel, wildActivatedIcon.Line, wildActivatedIcon.DrawableIndex, WildActivator.CycleAnimation);
                }

                // The start-spin sound looped by BuildStartSpinPlan is stopped here, before the
                // win sound begins.
                actionBatch.Add(Sounds.Stop(sounds.GetStartSpinSound()));
                actionBatch.Add(Sounds.Play(sounds.GetWinSound()));
                actionBatch.Add(Delay((duration > 0) ? duration : stateDuration));
                actionBatch.Add(Sounds.Stop(sounds.GetWinSound()));
            }

            // Each later stage always adds exactly three actions (play, delay, stop), even when
            // its batch is empty.
            for (int ctr = 1; ctr < animationData.Count; ctr++)
            {
                var iconDuration = 0f;
                var iconIndex = -1;
                foreach (var icon in animationData[ctr].IconsBatch)
                {
                    //if icon is animated and already animated - we know its duration and notify next cycle to wait for it to end
                    if (IsWild(icon.DrawableIndex) == false && icon.IsAnimated)
                    {
                        // The longest named animation of the animated non-wild icons sets how long
                        // the sound plays.
                        var view = engine.IconModel.Icon(icon.DrawableIndex, true, icon.Reel) as SceneObject;
                        AbstractAction action;
                        if (view != null && view.Actions.TryGetValue(animation, out action) && action is AbstractIntervalAction interval && interval.DurationInMilliseconds > iconDuration)
                            iconDuration = interval.DurationInMilliseconds;

                        if (animationData[ctr].Wilds.Count > 0 && wildActivator != null)
                        {
                            var wildIconIndex = -1;
                            // The loop keeps the last wild in the batch, not the first, and its
                            // index is resolved against the current icon's reel and then timed at
                            // that icon's line.
                            foreach (var wild in animationData[ctr].IconsBatch.Where(icon1 => wildIcons.Any(wildIcon => wildIcon.IconIndex == icon1.DrawableIndex)))
                            {
                                wildIconIndex = wild.DrawableIndex;
                            }

                            if (wildIconIndex != -1)
                            {
                                var wildIndex = wildEnumerator.GetIconIndex(wildIconIndex, icon.Reel, viewReels);
                                iconDuration = wildActivator.AnimationDuration(icon.Reel, icon.Line, wildIndex, WildActivator.CycleAnimation);
                            }
                        }

                        // The sound comes from the first animated non-wild icon that is neither in
                        // wildIcons nor id 2.
                        if (iconIndex == -1)
                        {
                            if (!wildIcons.Any(wildIcon => wildIcon.IconIndex == icon.DrawableIndex) && icon.DrawableIndex != 2)
                                iconIndex = icon.DrawableIndex;
                        }
                    }
                }

                // When no icon qualifies, the first icon of the batch is used whatever it is.
                if (iconIndex == -1 && animationData[ctr].IconsBatch.Count > 0)
                    iconIndex = animationData[ctr].IconsBatch.First().DrawableIndex;

                var sound = engine.IconModel.GetIconSound(iconIndex);
                actionBatch.Add(Sounds.Play(sound));
                // The sound lasts for the icon or wild duration when one was found. Otherwise it
                // uses the blink fallback above.
                actionBatch.Add(Delay((iconDuration > 0) ? iconDuration : stateDuration));
                actionBatch.Add(Sounds.Stop(sound));
            }

            // Returns a zero-length empty action only when stage 0 has no lines and there are no
            // later stages.
            if (actionBatch.Count > 0)
                return new SequenceInterval(actionBatch);
            return new EmptyIntervalAction(0);
        }


        /// <summary>
        /// Fixed id set that StartLineAnimations and StartLineSound treat as wild, apart from the
        /// wildIcons list. Any other id counts as a regular icon.
        /// </summary>
        protected static bool IsWild(int id)
        {
            if (id == 2 || id == 16)
                return true;

            if (id == 14 || id == 28)
                return true;

            if (id == 31)
                return true;

            return false;
        }

        /// <summary>
        /// Shows every win line at once as a single stage and adds the wild actions, then passes it
        /// to the shared sequence builder with the configured blink iterations.
        /// </summary>
        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // With no enabled win, only the no-win delay is returned.
            if (!CheckWinLinesEnabled(winLines, viewReels))
                return Delay(config.NoWinDelay);

            var animation = new AnimationLinesData();
            var data = new AnimationLinesDataItem();
            foreach (var line in winLines)
            {
                if (line.LineIndex != 0)
                    data.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }
            animation.Add(data);

            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
			// Fills startWilds and stopWilds for this stage before the sequence that runs them is
			// made.
			BuildWildAnimations(viewReels, winLines, animation, startWilds, stopWilds, data);
			return new SequenceInterval(MakeSequenceActions(viewReels, startWilds, stopWilds, animation, config, sounds, config.BlinkIterations));
        }

        /// <summary>
        /// Decides whether a reel counts for wild handling. The checks run in order: false before
        /// the first spin, then true for every reel when reel index 2 shows id 14, then true when
        /// this reel holds id 16, and only then the base rule.
        /// </summary>
        protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            if (_firstEnter)
                return false;
            // Reading viewReels[2] needs at least three reels in the view.
            if (viewReels[2].Contains(14))
                return true; //original wild
            for (int i = 0; i < viewReels[reel].Count; i++)
            {
                if (viewReels[reel][i] == 16)
                    return true; //stack wild
            }

            return base.ContainsReel(winLines, viewReels, reel, wildIndxes);
        }

        /// <summary>
        /// Both arguments are ignored, and the result is always the four indexes 0, 1, 2 and 3.
        /// </summary>
        protected override List<int> GetWildIndexes(int lineIndex, int lineCount)
        {
            var result = Enumerable.Range(0, 4).ToList();
            return result;
        }

        /// <summary>
        /// Id 14 on reel index 2 turns win lines on without regard to winLines. Every other case
        /// goes to the base check.
        /// </summary>
        protected override bool CheckWinLinesEnabled(List<Line> winLines, List<List<int>> viewReels)
        {
            if (viewReels[2].Contains(14)) //original wild
                return true;

            return base.CheckWinLinesEnabled(winLines, viewReels);
        }
    }
}
