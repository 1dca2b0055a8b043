/*
 * Builds timed action plans for a reel slot: staggered reel starts and stops, an anticipation stop
 * sequence that delays reels and speeds up later ones, sound playback, and line and wild win
 * presentation. Each public method returns an AbstractIntervalAction that is assembled at once
 * from the given outcome (viewReels, animation batches) and does its work only when the caller
 * runs it. The waits that depend on ReelEngine events subscribe when the plan is built and
 * unsubscribe themselves once their condition is met, so events raised between building and
 * running already count. Win presentation walks AnimationLinesData in order, with batch 0 handled
 * apart from the batches after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// Stateless factory methods; all state lives in the closures and arrays captured by each
    /// returned plan.
    /// </summary>
    public static class ActionPlans
    {
        /// <summary>
        /// Makes a pause by giving an empty interval action the requested length; time is rounded
        /// to whole milliseconds, so 12.5 becomes 12 (banker's rounding) and 12.6 becomes 13.
        /// </summary>
        public static AbstractIntervalAction Delay(float time)
        {
            var action = (AbstractIntervalAction)new EmptyIntervalAction(0);
            action.DurationInMilliseconds = (int)Math.Round(time);
            return action;
        }

        public static class Spin
        {
            /// <summary>
            /// Builds a sequence with one discrete step per reel, each lasting reelsDelay and
            /// carrying the reel index i. reelsNumberChange is subscribed to every step, so it
            /// receives indices 0, 1, … reelsCount-1 in turn, spaced by reelsDelay. For example, 5
            /// reels and a delay of 100 call it for reels 0 to 4 across about 500 ms. With
            /// reelsCount 0 the sequence is empty.
            /// </summary>
            public static AbstractIntervalAction ReelAction(int reelsCount, int reelsDelay, Action<int> reelsNumberChange)
            {
                var reelActions = new List<AbstractIntervalAction>();

                for (var i = 0; i < reelsCount; i++)
                {
                    var reelAction = new DiscreteIntervalAction<int>().WithParameters(reelsDelay, i);
                    reelAction.ValueChange += reelsNumberChange;
                    reelActions.Add(reelAction);
                }

                return new SequenceInterval(reelActions);
            }

            /// <summary>
            /// Starts every reel in staggered order and runs a wait beside it that ends only when
            /// the engine has reported acceleration for every reel, so the returned action lasts
            /// until the slowest reel is up to speed.
            /// </summary>
            private static AbstractIntervalAction WaitForAccelerateReels(ReelEngine engine, int delay, Vector2D velocity, int accelerationTime)
            {
                var reelAction = ReelAction(engine.ReelConfig.ReelCount, delay, reel => engine.Start(reel, velocity, accelerationTime));
                var wait = new EmptyIntervalAction(0);
                // The wait is not meant to end on its own time; it is closed by the wait.End()
                // call in the handler below.
                wait.DurationInMilliseconds = (int)Math.Round(double.NegativeInfinity);
                // One bit per reel still to accelerate: with 5 reels the mask starts at 0b11111
                // (31). This relies on ReelCount staying below the bit width of int.
                int reelAccelerateMask = (1 << engine.ReelConfig.ReelCount) - 1;
                Action<int> OnReelAccelerated = null;
                OnReelAccelerated = (int reel) =>
                {
                    // Clearing an already-cleared bit does nothing, so repeated events for the
                    // same reel cannot end the wait early; only the last distinct reel brings the
                    // mask to 0.
                    reelAccelerateMask &= ~(1 << reel);
                    if (reelAccelerateMask == 0)
                    {
                        wait.End();
                        engine.ReelAccelerated -= OnReelAccelerated;
                    }
                };
                // The handler is attached at build time, not when the plan starts, and stays
                // attached until every reel has reported.
                engine.ReelAccelerated += OnReelAccelerated;
                // Both branches run at once; the parallel action is not done until the staggered
                // starts have run and the wait has been ended.
                return new ParallelInterval(wait, reelAction);
            }

            public static AbstractIntervalAction SpinStart(ReelEngine engine, int delay, Vector2D velocity, int accelerationTime) => 
                WaitForAccelerateReels(engine, delay, velocity, accelerationTime);

            /// <summary>
            /// Same start and wait pattern as WaitForAccelerateReels, but as soon as each reel
            /// accelerates it is pushed on to the anticipation speed and an anticipation animation
            /// is started on it.
            /// </summary>
            public static AbstractIntervalAction ReSpinStart(
                ReelEngine engine, 
                int delay, 
                Vector2D velocity, 
                int accelerationTime,
                IAnticipationConfig config, 
                IList<IReelAnimationActivator> anticipatorActivators)
            {
                var reelAction = ReelAction(engine.ReelConfig.ReelCount, delay, reel => engine.Start(reel, velocity, accelerationTime));
                var speedUpVelocity = new Vector2D(0, config.AnticipatedSpinSpeed);
                var wait = new EmptyIntervalAction(0);

                wait.DurationInMilliseconds = (int)Math.Round(double.NegativeInfinity);
                int reelAccelerateMask = (1 << engine.ReelConfig.ReelCount) - 1;
                Action<int> OnReelAccelerated = null;
                OnReelAccelerated = (int reel) =>
                {
                    // Runs per reel at the moment of acceleration, before the mask check, so every
                    // reel (including the last) gets the speed change and animation.
                    engine.ChangeVelocity(reel, speedUpVelocity, config.AcceleratedDuration);
                    anticipatorActivators[1].Start(reel, 1, -1, config.AnticipationIcons[1]);

                    reelAccelerateMask &= ~(1 << reel);
                    if (reelAccelerateMask == 0)
                    {
                        wait.End();
                        engine.ReelAccelerated -= OnReelAccelerated;
                    }
                };
                engine.ReelAccelerated += OnReelAccelerated;
                return new ParallelInterval(wait, reelAction);
            }

            /// <summary>
            /// Stops reels in staggered order; for each reel it first stops the anticipation
            /// animation started by ReSpinStart, then lands the reel on its column from viewReels
            /// and plays the stop sound.
            /// </summary>
            public static AbstractIntervalAction ReSpinStop(ReelEngine engine, int delay, 
                List<List<int>> viewReels, IReelSoundModel sounds, IList<IReelAnimationActivator> anticipatorActivators) => 
                ReelAction(
                    engine.ReelConfig.ReelCount,
                    delay,
                    reel => 
                        {
                            anticipatorActivators[1].Stop(reel, 1, -1, 2);
                            engine.Stop(reel, viewReels[reel]);
                            sounds.GetStopReelSound().Play();
                        });

            /// <summary>
            /// Plain staggered stop: reel i lands on viewReels[i] and the stop sound plays once per
            /// reel. viewReels must have at least ReelCount columns.
            /// </summary>
            public static AbstractIntervalAction RegularSpinStop(ReelEngine engine, int delay, List<List<int>> viewReels, IReelSoundModel sounds) => 
                ReelAction(
                    engine.ReelConfig.ReelCount,
                    delay,
                    reel => 
                        {
                            engine.Stop(reel, viewReels[reel]);
                            sounds.GetStopReelSound().Play();
                        });

            /// <summary>
            /// Returns a wait that is released (Skip set) when the engine reports that reelNumber
            /// has stopped.
            /// </summary>
            public static AbstractIntervalAction WaitForStopReel(ReelEngine engine, int reelNumber)
            {
                var wait = new WaitAction();
                Action<int> OnReelStoped = null;
                OnReelStoped = (reel) =>
                {
                    // Stop events for other reels are ignored and leave the handler attached, so
                    // it only detaches on the matching reel.
                    if (reel == reelNumber)
                    {
                        wait.Skip = true;
                        engine.ReelStoped -= OnReelStoped;
                    }
                };
                engine.ReelStoped += OnReelStoped;
                return wait;
            }

            /// <summary>
            /// Wait released by the engine's SlotsStoped event; the handler detaches after the
            /// first event it sees.
            /// </summary>
            public static AbstractIntervalAction WaitForSlotStop(ReelEngine engine)
            {
                var wait = new WaitAction();
                Action onSlotStoped = null;
                onSlotStoped = () =>
                {
                    wait.Skip = true;
                    engine.SlotsStoped -= onSlotStoped;
                };
                engine.SlotsStoped += onSlotStoped;
                return wait;
            }

            /// <summary>
            /// Works out the whole stop sequence up front from the final symbols in viewReels. For
            /// each reel it adds a stop delay and a stop call, then, per anticipation icon whose
            /// reel set includes that reel, either marks another found icon (and at the
            /// last-but-one needed icon inserts a step that speeds up every later reel), or, when a
            /// win is no longer reachable, ends that anticipation. Finally it waits for the whole
            /// slot to stop and silences every anticipation and acceleration sound.
            /// </summary>
            public static AbstractIntervalAction AnticipationSpinStop(
                ReelEngine engine, 
                List<List<int>> viewReels, 
                IAnticipationConfig config, 
                ISpinConfig spinConfig, 
                IList<IReelAnimationActivator> anticipatorActivators, 
                IReelSoundModel sounds)
            {
                // Per anticipation icon: how many of its reels have been passed, how many of them
                // show the icon, and whether anticipation for it is already finished. The arrays
                // are filled while building, not while running.
                var anticipatorCount = new int[config.AnticipationIcons.Length];
                var anticipatorIconFound = new int[config.AnticipationIcons.Length];
                var anticipatorStopped = new bool[config.AnticipationIcons.Length];
                var actions = new List<AbstractIntervalAction>();

                var velocity = new Vector2D(0, config.AnticipatedSpinSpeed);
                // Restarts the stop sound (Stop then Play) every time a reel changes direction, so
                // a quick run of changes is not masked by a sound still playing.
                Action<int> playstop = (reel) => 
                {
                    var sound = sounds.GetStopReelSound();
                    if (sound != null)
                    {
                        sound.Stop();
                        sound.Play();
                    }
                }; 

                // Attached when the plan starts running, and detached by the last action in the
                // plan.
                actions.Add(new FuncIntervalAction(() =>
                {
                    engine.ReelDirectionChange += playstop;
                }, true));

                // Reels are visited in viewReels order, which must match the engine's reel
                // indices.
                for (var i = 0; i < viewReels.Count; i++)
                {
                    var closureReel = i;
                    // Remembered so the stop delay for this reel can be replaced later in the loop
                    // with the longer anticipation delay.
                    var waitReelStopIndex = actions.Count;
                    actions.Add(Delay(spinConfig.SpinStopDelay));
                    // The reel index is copied into closureReel so each stop call uses its own
                    // reel and not the loop variable's final value.
                    actions.Add(new FuncIntervalAction(() => engine.Stop(closureReel, viewReels[closureReel]), true));

                    // Position right after this reel's stop call; the speed-up step is inserted
                    // here so it runs before this reel's anticipation actions appended below.
                    var reelStopIndex = actions.Count;
                    for (var anticipatorNum = 0; anticipatorNum < config.AnticipationIcons.Length; anticipatorNum++)
                    {
                        // Once an icon's anticipation is finished, its later reels add nothing for
                        // it.
                        if (!anticipatorStopped[anticipatorNum])
                        {
                            // index is used only as found / not found: it tells whether reel i
                            // belongs to this icon's anticipation reels.
                            var index = Array.IndexOf(config.AnticipationReels[anticipatorNum], i);
                            if (index != -1)
                            {
                                anticipatorCount[anticipatorNum] ++;
                                var closureAnticipator = anticipatorNum;

                                // Checked before this reel's own icon is counted, so the longer
                                // delay applies to the reels after the one that reaches the
                                // threshold. With MinIconsForWin[0] = 3, the reel showing the 2nd
                                // icon keeps SpinStopDelay and each later anticipation reel waits
                                // ContinueDurationAnticipating.
                                if (anticipatorIconFound[closureAnticipator] >= config.MinIconsForWin[0] - 1)
                                {
                                    actions[waitReelStopIndex] = Delay(config.ContinueDurationAnticipating);
                                }

                                // Extra icons in AdditionalAnticipationIcons, where present for
                                // this icon slot, count the same as the main anticipation icon
                                // when they appear in this reel's column.
                                var isExtraIconToCostum = config.AdditionalAnticipationIcons != null && config.AdditionalAnticipationIcons.Count() > anticipatorNum
                                    && viewReels[closureReel].Any(x => config.AdditionalAnticipationIcons[anticipatorNum].Contains(x));

                                if (viewReels[closureReel].Contains(config.AnticipationIcons[anticipatorNum]) || isExtraIconToCostum)
                                {
                                    anticipatorIconFound[closureAnticipator] ++;
                                    // Only the exact crossing triggers the speed-up: with a
                                    // threshold of 3, the 2nd found icon inserts it and the 3rd
                                    // and later take the else path.
                                    if (anticipatorIconFound[closureAnticipator] == config.MinIconsForWin[0] - 1)
                                    {
                                        var reelsSpeedupActions = new List<AbstractIntervalAction>
                                        {
                                            WaitForStopReel(engine, closureReel),
                                            ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()),
                                            new FuncIntervalAction(() =>
                                            {
                                                for (var reel = closureReel + 1; reel < engine.ReelConfig.ReelCount; reel++)
                                                {
                                                    engine.ChangeVelocity(reel, velocity, config.AcceleratedDuration);
                                                }
                                            }, true)
                                        };
                                        // The inserted sequence waits for this reel to stop, plays
                                        // the acceleration sound, then changes the velocity of
                                        // every reel after this one to the anticipation speed.
                                        actions.Insert(reelStopIndex, new SequenceInterval(reelsSpeedupActions));
                                    }
                                    else
                                    {
                                        // For icons found before or after the threshold, the plan
                                        // still waits for this reel to land before starting its
                                        // anticipation animation and sound.
                                        actions.Add(WaitForStopReel(engine, closureReel));
                                    }

                                    var activatorIndex = anticipatorNum;
                                    // Starts the anticipation animation on this reel and plays
                                    // that reel's anticipator sound, if one exists.
                                    actions.Add(new FuncIntervalAction(() =>
                                    { 
                                        anticipatorActivators[activatorIndex].Start(
                                            closureReel, 
                                            closureAnticipator, 
                                            config.AnticipationIcons[closureAnticipator], 
                                            config.AnticipationIcons[closureAnticipator]);
                                        		
                                        ISoundPlayerWrapper sound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                        if (sound != null)
                                        {
                                            sound.Play();
                                        }
                                    }, true));                                        
                                }
                                else if (config.AnticipationReels[anticipatorNum].Length - anticipatorCount[anticipatorNum] 
                                    + anticipatorIconFound[closureAnticipator] < config.MinIconsForWin[0])
                                {
                                    // Reached when the reels left for this icon cannot make a win:
                                    // reels left = AnticipationReels length minus reels passed
                                    // (which includes this one). With 5 reels, a threshold of 3, 4
                                    // passed and 1 found, 5 - 4 + 1 = 2 < 3. If nothing was found
                                    // yet there is nothing to undo, so only the finished flag is
                                    // set.
                                    if (anticipatorIconFound[closureAnticipator] != 0)
                                    {
                                        actions.Add(WaitForStopReel(engine, closureReel));
                                        actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

                                        var activatorIndex = anticipatorNum;
                                        // isLose is fixed from the count at build time and
                                        // captured in the closure.
                                        var isLose = anticipatorIconFound[anticipatorNum] < config.MinIconsForWin[0];
                                        actions.Add(new FuncIntervalAction(() =>
                                        {
                                            // Walks every reel of this icon's anticipation set,
                                            // not only those already passed, stopping their
                                            // animations and sounds.
                                            for (var reel = 0; reel < config.AnticipationReels[closureAnticipator].Length; reel++)
                                            {
                                                if (isLose)
                                                {
                                                    anticipatorActivators[activatorIndex].Stop(
                                                        config.AnticipationReels[closureAnticipator][reel], 
                                                        closureAnticipator, 
                                                        config.AnticipationIcons[closureAnticipator], 
                                                        closureAnticipator);                                            
                                                }
                                                ISoundPlayerWrapper sound = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][reel], closureAnticipator);
                                                if (sound != null)
                                                {
                                                    sound.Stop();
                                                }
                                            }
                                        }, true));
                                    }
                                    // From here on this icon is skipped for the remaining reels.
                                    anticipatorStopped[anticipatorNum] = true;
                                }
                            }
                        }
                    }
                }

                // After the last reel's actions, the plan waits for the whole slot to stop before
                // the final cleanup.
                actions.Add(WaitForSlotStop(engine));
                // Silences any anticipator sound that is still playing on any anticipation reel of
                // any icon.
                actions.Add(new FuncIntervalAction(() =>
                {
                    for (var i = 0; i < config.AnticipationIcons.Length; i++)
                    {
                        for (var j = 0; j < config.AnticipationReels[i].Length; j++)
                        {
                            var sound = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i);
                            if (sound != null)
                            {
                                sound.Stop();
                            }
                        }
                    }
                }, true));
                actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                // Undoes the subscription made by the first action of the plan.
                actions.Add(new FuncIntervalAction(() => engine.ReelDirectionChange -= playstop, true));
                return new SequenceInterval(actions);
            }
        }

        /// <summary>
        /// Sound actions that do nothing for a null sound, so callers can pass through whatever the
        /// sound model returns.
        /// </summary>
        public static class Sounds
        {
            public static AbstractIntervalAction Play(ISoundPlayerWrapper sound) => new FuncIntervalAction(() =>
            {
                if (sound != null)
                {
                    sound.Play();
                }
            }, true);

            /// <summary>
            /// Marks the sound as looping, then hands playback to a nearby state machine if there
            /// is one; it plays the sound directly only when no state machine takes the event.
            /// </summary>
            public static AbstractIntervalAction PlayLooping(ISoundPlayerWrapper sound) => new FuncIntervalAction(() =>
            {
                if (sound != null)
                {
                    sound.Loop = true;
    				// The "sound" event goes to the state machine in place of a direct Play call.
    				if (!IsCanUseStateMachine(sound.Root, "sound"))
    				{
                    sound.Play();
                }
                }
            }, true);

            /// <summary>
            /// Stop sends "stop_sound" and FadeStop sends "fade_out" when a state machine is found;
            /// either way, without one the sound is stopped at once.
            /// </summary>
            public static AbstractIntervalAction Stop(ISoundPlayerWrapper sound) => new FuncIntervalAction(() =>
            {
                if (sound != null)
                {
    				if (!IsCanUseStateMachine(sound.Root, "stop_sound"))
    				{
                    sound.Stop();
                }
                }
            }, true);

            public static AbstractIntervalAction FadeStop(ISoundPlayerWrapper sound) => new FuncIntervalAction(() =>
            {
                if (sound != null)
                {
    				if (!IsCanUseStateMachine(sound.Root, "fade_out"))
    				{
                    sound.Stop();
                }
                }
            }, true);
    		
    		/// <summary>
    		/// Looks for a state machine on the parent of the sound's component, or on the
    		/// grandparent when the parent has none; no higher level is searched. When found, the
    		/// event named name is sent and true is returned; otherwise nothing is sent and false
    		/// is returned.
    		/// </summary>
    		private static bool IsCanUseStateMachine(GameComponent sound, String name) {
    			GameComponent parent = sound.GetParent();
    			if(parent != null){
    				// Climbs only when the parent lacks a state machine and has a parent of its
    				// own.
    				if((parent.GetStateMachine() == null) && (parent.GetParent() != null))
    				{
    					parent = parent.GetParent();
    				}
    				if(parent != null && parent.GetStateMachine() != null)
    				{
    					parent.GetStateMachine().SendEvent(new ParamEvent<String>(name));
    					return true;
    				}
    			}
    			
    			return false;
    		}
                        
            /// <summary>
            /// Builds the sound timeline matching StartLineAnimations: for batch 0, the win sound
            /// for as long as the all-lines blink (or the first wild's animation); for each later
            /// batch, one icon sound held for that batch's longest animation time.
            /// </summary>
            public static AbstractIntervalAction StartLineSound(
                ReelEngine engine, 
                AnimationLinesData animationData, 
                string animation,
                float blinkDuration,
                int blinkIterations,
                IReelSoundModel sounds,
                List<IconDescr> wildIcons,
                IWildEnumerator wildEnumerator,
                List<List<int>> viewReels,
                IReelAnimationActivator wildActivator = null)
            {
                var actions = new List<AbstractIntervalAction>();
                // Batch 0 is skipped when it has no lines, so its sounds play only when there are
                // lines to show.
                if (animationData[0].LinesBatch.Count != 0)
                {
                    // Blink is built with a null renderer only to read its length; the closure
                    // that touches the renderer is never run here.
                    var blinkDeleay = Line.Blink(null, blinkDuration, blinkIterations).DurationInMilliseconds;
                    // With a wild in batch 0, the sound lasts as long as the first wild's cycle
                    // animation, so it matches the visual length in StartLineAnimations.
                    if (wildActivator != null && animationData[0].Wilds.Count > 0)
                    {
                        var firstWild = animationData[0].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                        if (firstWild != null)
                        {
                            blinkDeleay = wildActivator.AnimationDuration(firstWild.Reel, firstWild.Line, firstWild.DrawableIndex, WildActivator.CycleAnimation);
                        }
                    }

                    actions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
                    actions.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));
                    actions.Add(ActionPlans.Delay(blinkDeleay));
                    actions.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));
                }

                // Starts at 1 because batch 0 was handled above; each later batch adds play, delay
                // and stop for one icon sound.
                for (var index = 1; index < animationData.Count; index++)
                {
                    var maxAnimationTime = 0f;
                    var spin = -1;
                    // Only animated icons add to the duration and the sound choice.
                    foreach (var iconIndex in animationData[index].IconsBatch)
                    {
                        if (iconIndex.IsAnimated)
                        {
                            var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel);
                            AbstractIntervalAction value;
                            // Keeps the longest duration of the named animation among the batch's
                            // animated icons.
                            if (icon != null && icon.GetActions().TryGetValue(animation, out value) && value.DurationInMilliseconds > maxAnimationTime)
                            {
                                maxAnimationTime = value.DurationInMilliseconds;
                            }

                            // When the batch has wilds, the wild's cycle duration replaces the
                            // icon maximum rather than being compared with it.
                            if (animationData[index].Wilds.Count > 0 && wildActivator != null)
                            {
                                var wild = -1;
                                // The loop keeps overwriting wild, so it ends with the last wild
                                // icon in the batch.
                                foreach (var wildBatchIcon in animationData[index].IconsBatch.Where(batchIcon => wildIcons.Any(wildIcon => wildIcon.IconIndex == batchIcon.DrawableIndex)))
                                {
                                    wild = wildBatchIcon.DrawableIndex;
                                }

                                if (wild != -1)
                                {
                                    // Uses the current icon's reel and line with the wild's icon
                                    // index to ask the activator for the cycle length.
                                    var wildIndex = wildEnumerator.GetIconIndex(wild, iconIndex.Reel, viewReels);
                                    maxAnimationTime = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, wildIndex, WildActivator.CycleAnimation);
                                }
                            }

                            // The sound icon is the first animated icon that is not a wild and
                            // whose DrawableIndex is not 2.
                            if (spin == -1)
                            {
                                if (!wildIcons.Any(wildIcon => wildIcon.IconIndex == iconIndex.DrawableIndex) && iconIndex.DrawableIndex != 2)
                                {
                                    spin = iconIndex.DrawableIndex;   
                                }
                            }
                        }
                    }

                    // Fallback for a batch with no such icon: the first icon of the batch, even if
                    // it is a wild. For an empty batch spin stays -1.
                    if (spin == -1 && animationData[index].IconsBatch.Count > 0)
                    {
                        spin = animationData[index].IconsBatch.First().DrawableIndex;
                    }

                    var sound = engine.IconModel.GetIconSound(spin);
                    actions.Add(ActionPlans.Sounds.Play(sound));
                    // With no icon or wild time the visual plays the full blink, and so does the sound.
                    actions.Add(ActionPlans.Delay(maxAnimationTime > 0 ? maxAnimationTime : Line.Blink(null, blinkDuration, blinkIterations).DurationInMilliseconds));
                    actions.Add(ActionPlans.Sounds.Stop(sound));
                }

                // With no actions at all the result is a zero-length empty action, never a null.
                return actions.Count > 0 ? (AbstractIntervalAction)new SequenceInterval(actions) : new EmptyIntervalAction(0);
            }
        }

        /// <summary>
        /// Line and icon visuals for showing wins: line blinking, drawing and clearing lines,
        /// starting and stopping icon animations, and the batch-by-batch win presentation.
        /// </summary>
        public static class Line
        {
            /// <summary>
            /// One blink dims every drawn line from 255 to 0 alpha and back, each half taking
            /// blinkDuration, repeated iterations times.
            /// </summary>
            public static AbstractIntervalAction Blink(IReelsLinesObject renderer, float blinkDuration, int iterations)
            {
                Action<byte> setAlpha = (byte alpha) => 
                {
                    foreach (var line in renderer.DrawableLines)
                    {
                        var color = line.Color;
                        line.Color = new Evtero.Color(color.R, color.G, color.B, alpha);
                    }
                };
                // Linear blend between the two bytes, truncated back to byte: dimming at amount
                // 0.5 gives 255 + (0 - 255) * 0.5 = 127.5, stored as 127.
                var intensify = new InterpolateIntervalAction<byte>().WithParameters(
                    blinkDuration, 
                    (byte)0, 
                    byte.MaxValue, 
                    (v1, v2, amount) => (byte)(v1 + (v2 - v1) * amount));
                intensify.ValueChange += setAlpha;
                var dim = new InterpolateIntervalAction<byte>().WithParameters(
                    blinkDuration, 
                    byte.MaxValue, 
                    (byte)0, 
                    (v1, v2, amount) => (byte)(v1 + (v2 - v1) * amount));
                dim.ValueChange += setAlpha;
                // Dim comes first, so each iteration starts from full alpha and ends back at full
                // alpha.
                var animation = new RepeatInterval(new SequenceInterval(dim, intensify), iterations);
                return animation;
            }

            /// <summary>
            /// Looks up the landed entity at this reel and line when the action runs; when none is
            /// found it breaks into an attached debugger and otherwise does nothing.
            /// </summary>
            public static AbstractIntervalAction StartAnimationOnIcon(ReelEngine engine, int reelIndex, int lineIndex, string animation) => 
                new FuncIntervalAction(() =>
                {
                    var entity = engine.GetStopedEntity(reelIndex, lineIndex);
                    if (entity != null)
                    {
                        engine.StartAnimation(entity, animation);
                    }
                    else if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }, true);

            public static AbstractIntervalAction StopAnimationOnIcon(ReelEngine engine, int reelIndex, int lineIndex, string animation) => 
                new FuncIntervalAction(() =>
                {
                    var entity = engine.GetStopedEntity(reelIndex, lineIndex);
                    if (entity != null)
                    {
                        engine.StopAnimation(entity, animation);
                    }
                    else if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }, true);

            /// <summary>
            /// Clears first, so the given lines replace whatever was drawn rather than adding to
            /// it.
            /// </summary>
            public static AbstractIntervalAction AddLinesToDraw(IReelsLinesObject renderer, List<ColoringLine> lines) =>
                new SequenceInterval(ClearLines(renderer), new FuncIntervalAction(
                    () => 
                    {
                        renderer.DrawableLines.AddRange(lines);
                    },
                    true));

            /// <summary>
            /// Alpha is set back to 255 before the lines are dropped, so a line object drawn again
            /// later does not keep the faded alpha left by a blink.
            /// </summary>
            public static AbstractIntervalAction ClearLines(IReelsLinesObject renderer) => 
                new FuncIntervalAction(() =>
                {
                    foreach (var line in renderer.DrawableLines)
                    {
                        var color = line.Color;
                        line.Color = new Evtero.Color(color.R, color.G, color.B, (byte)255);
                    }

                    renderer.DrawableLines.Clear();
                }, true);

            /// <summary>
            /// Plays the win presentation batch by batch. Batch 0 draws all its lines, starts its
            /// wild animations and blinks. Each later batch stops wilds that left, starts wilds
            /// that joined, starts the "repeated" animation on animated icons, draws its lines,
            /// blinks for the batch's time, then stops the icon animations and clears the lines.
            /// The animation parameter is used only to look up durations.
            /// </summary>
            public static AbstractIntervalAction StartLineAnimations(
                ReelEngine engine, 
                IReelsLinesObject renderer, 
                AnimationLinesData animationData, 
                string animation,
                float blinkDuration,
                int blinkIterations,
                List<IconDescr> wildIcons,
                IWildEnumerator wildEnumerator,
                List<List<int>> viewReels,
                IReelAnimationActivator wildActivator = null)
            {
                var maxAnimationTime = 0f;
                var blink = Blink(renderer, blinkDuration, blinkIterations);
                var actions = new List<AbstractIntervalAction>();

                // Batch 0 is shown only when it has lines.
                if (animationData[0].LinesBatch.Count > 0)
                {
                    actions.Add(AddLinesToDraw(renderer, animationData[0].LinesBatch));
                    // Needs both an activator and at least one wild in the batch; the first wild
                    // icon in IconsBatch order sets the blink length.
                    if (wildActivator != null && animationData[0].Wilds.Count > 0)
                    {
                        IconIndex firstWild = null;
                        foreach (var icon in animationData[0].IconsBatch)
                        {
                            if (wildIcons.Any(wild => wild.IconIndex == icon.DrawableIndex))
                            {
                                firstWild = icon;
                                break;
                            }
                        }

                        if (firstWild != null)
                        {
                            maxAnimationTime = wildActivator.AnimationDuration(firstWild.Reel, firstWild.Line, firstWild.DrawableIndex, WildActivator.CycleAnimation);
                        }

                        // animationData[0].Wilds is compared against p.Reel, so its entries are
                        // reel indices; every batch icon on such a reel is started through the
                        // wild activator.
                        actions.Add(new FuncIntervalAction(() =>
                        {
                            for(var wildIndex = 0; wildIndex < animationData[0].Wilds.Count; wildIndex ++)
                            {
                                var wild = animationData[0].Wilds[wildIndex];
                                foreach(var icon in animationData[0].IconsBatch.FindAll(p => p.Reel == wild))
                                {
                                    var reelLenght = viewReels[icon.Reel].Count;
                                    // This counts consecutive cells of the icon's reel from the
                                    // start position that hold the icon itself, which gives the
                                    // length of the stacked wild.
                                    var linesForWildInReel = viewReels[icon.Reel].GetRange(icon.Line, reelLenght - icon.Line).TakeWhile(p => p == icon.DrawableIndex).ToList().Count();
                                    var wildPosition = wildEnumerator.GetIconPosition(icon.Line, linesForWildInReel); 
                                    var wildDrawableIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, icon.Reel, viewReels);
                                    wildActivator.Start(icon.Reel, wildPosition, wildDrawableIndex, WildActivator.CycleAnimation);
                                }
                            }
                        }, true));
                    }
                    // With a wild length the blink is wrapped in TimedIntervalAction with that
                    // length; otherwise the blink runs its own length.
                    actions.Add(maxAnimationTime > 0.0f ? (AbstractIntervalAction)new TimedIntervalAction(blink, maxAnimationTime) : blink);
                }

                // Each later batch is compared with the one before it, so wild animations carry
                // over between batches without restarting.
                for (var index = 1; index < animationData.Count; index++)
                {
                    maxAnimationTime = 0f;

                    // The set differences depend on IconIndex equality and hashing; icons equal in
                    // both batches drop out of both sets.
                    var previusAnimation = new HashSet<IconIndex>(animationData[index - 1].IconsBatch);
                    var nowAnimation = new HashSet<IconIndex>(animationData[index].IconsBatch);
                    // Wilds only in the previous batch are stopped, wilds only in this batch are
                    // started; wilds present in both batches keep running.
                    previusAnimation.ExceptWith(nowAnimation);
                    nowAnimation.ExceptWith(animationData[index - 1].IconsBatch);
                    // Non-wild icons in these sets are skipped, as are all icons when there is no
                    // activator.
                    foreach (var wild in previusAnimation)
                    {
                        var iconIndex = wild.DrawableIndex;
                        if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                        {
                            var reel = wild.Reel;
                            var line = wild.Line;
                            var reelHeight = viewReels[reel].Count;
                            var wildDrawableIndex = wild.DrawableIndex;
                            var wildCount = viewReels[reel].GetRange(line, reelHeight - line).TakeWhile(p => p == wildDrawableIndex).ToList().Count();
                            var wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                            var wildPosition = wildEnumerator.GetIconPosition(line, wildCount);
                            // When the cell above holds the same wild, this cell is inside a
                            // stack. The loop below moves the position to the top of that stack,
                            // scanning upward while the cells match.
                            var prewLine = line > 0 ? line - 1 : line;
                            var prewWild = line != prewLine ? viewReels[reel][prewLine] : -1;
                            if (prewWild == wild.DrawableIndex)
                            {
                                for (var i = line; i >= 0; i --)
                                {
                                    if (viewReels[reel][i] != wild.DrawableIndex)
                                        break;
                                    wildPosition = wildEnumerator.GetIconPosition(i, wildCount);
                                }
                            }

                            // Reel, position and index are plain locals computed now, so the stop
                            // call uses this wild's values when it runs.
                            actions.Add(new FuncIntervalAction(() => wildActivator.Stop(reel, wildPosition, wildIndex, WildActivator.CycleAnimation), true));
                        }
                    }

                    // Same position logic as above, used to start each wild that is new in this
                    // batch.
                    foreach (var wild in nowAnimation)
                    {
                        var iconIndex = wild.DrawableIndex;
                        if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                        {
                            var reel = wild.Reel;
                            var line = wild.Line;
                            var reelHeight = viewReels[reel].Count;
                            var wildDrawableIndex = wild.DrawableIndex;
                            var wildCount = viewReels[reel].GetRange(line, reelHeight - line).TakeWhile(p => p == wildDrawableIndex).ToList().Count();
                            var wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                            var wildPosition = wildEnumerator.GetIconPosition(line, wildCount);
                            var prewLine = line > 0 ? line - 1 : line;
                            var prewWild = line != prewLine ? viewReels[reel][prewLine] : -1;
                            if (prewWild == wild.DrawableIndex)
                            {
                                for (var i = line; i >= 0; i --)
                                {
                                    if (viewReels[reel][i] != wild.DrawableIndex)
                                        break;
                                    wildPosition = wildEnumerator.GetIconPosition(i, wildCount);
                                }
                            }

                            actions.Add(new FuncIntervalAction(() => wildActivator.Start(reel, wildPosition, wildIndex, WildActivator.CycleAnimation), false));
                        }
                    }

                    // Works out this batch's blink length and queues the looping "repeated"
                    // animation on each animated icon.
                    foreach (var iconIndex in animationData[index].IconsBatch)
                    {
                        if (iconIndex.IsAnimated)
                        {
                            var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel);
                            AbstractIntervalAction value;
                            if (icon != null && icon.GetActions().TryGetValue(animation, out value) && value.DurationInMilliseconds > maxAnimationTime)
                            {
                                maxAnimationTime = value.DurationInMilliseconds;
                            }

                            // As in StartLineSound, the first wild's cycle duration replaces the
                            // icon maximum when the batch has wilds.
                            if (animationData[index].Wilds.Count > 0 && wildActivator != null)
                            {
                                var wild = animationData[index].IconsBatch.FindAll(batchIcon => wildIcons.Any(p => p.IconIndex == batchIcon.DrawableIndex)).FirstOrDefault();
                                if (wild != null)
                                {
                                    maxAnimationTime = wildActivator.AnimationDuration(wild.Reel, wild.Line, wild.DrawableIndex, WildActivator.CycleAnimation);
                                }
                            }

                            actions.Add(StartAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, "repeated"));
                        }
                        else if (wildActivator != null)
                        {
                            // A non-animated icon sets the length to its own activator duration,
                            // overwriting any earlier value in this batch.
                            maxAnimationTime = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, iconIndex.DrawableIndex, WildActivator.CycleAnimation);
                        }
                    }

                    // Replaces the previous batch's lines with this batch's lines before the
                    // blink.
                    actions.Add(AddLinesToDraw(renderer, animationData[index].LinesBatch));
                    actions.Add(maxAnimationTime > 0.0f ? (AbstractIntervalAction)new TimedIntervalAction(blink, maxAnimationTime) : blink);
                    
                    // Every icon in the batch gets a stop, including icons for which no "repeated"
                    // animation was started.
                    foreach (var iconIndex in animationData[index].IconsBatch)
                    {
                        actions.Add(StopAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, "repeated"));
                    }

                    // Restores alpha and empties the renderer so the next batch starts with no
                    // lines.
                    actions.Add(ClearLines(renderer));
                }

                // As in StartLineSound, an empty plan is a zero-length empty action.
                return actions.Count > 0 ? (AbstractIntervalAction)new SequenceInterval(actions) : new EmptyIntervalAction(0);
            }
        }
    }
}
