/*
 * Builds the animated stop sequence for a Slot113 spin in which reels may show anticipation.
 * BuildStopAnticipatedSpinPlan reads the spin result and the config to pick stop delays, then
 * hands off to the static AnticipationSpinStop. That method walks the view reels in order and
 * emits one flat list of timed actions: a delay and a reel stop per reel, plus, for each
 * anticipator, waits, activator starts, acceleration or cancellation. The per-anticipator counters
 * change while the plan is built, not while it plays, so every branch is decided from the final
 * reels, which are already known. The reel-direction sound handler is subscribed by the plan's
 * first action and removed by its last.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Utils;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot94;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    internal class Slot113ActionPlanBuilder : BaseActionPlanBuilder
    {
        private readonly Slot113Config _slotConfig;
        private readonly  ResponseWrapper _responseWrapper;
        private readonly Slot113JackpotPanelComponent _jackpotPanelComponent;

  
        public Slot113ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, Slot113Config slotConfig, 
            ResponseWrapper responseWrapper, Slot113JackpotPanelComponent jackpotPanelComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, 
                wildIcons, wildEnumerator)
        {
            _slotConfig = slotConfig;
            _responseWrapper = responseWrapper;
            _jackpotPanelComponent = jackpotPanelComponent;
        }
        
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            var isRandomMultiplier = Slot113Helper.IsRandomMultiplierReceived(_responseWrapper.SpinResult);
            var fastReelStopDelay = _slotConfig.RandomMultiplierReelStopDelay;
            var longReelStopDelay = _slotConfig.JackpotAnticipationReelStopDelay;
            // The extra pause after all reels stop applies only when the last reel shows a jackpot
            // icon; otherwise a zero-length empty action keeps the same three-step sequence.
            var slotAfterStopDelay = Slot113Helper.IsJackpotIconOnLastReel(viewReels) ? _slotConfig.SlotAfterStopDelay : 0;
            var actions = new List<AbstractIntervalAction>();
            actions.Add(AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds, _jackpotPanelComponent.IsReelAnticipated, isRandomMultiplier, fastReelStopDelay, longReelStopDelay));
            // The float delay is rounded to whole milliseconds, so 449.6 becomes 450.
            actions.Add(new EmptyIntervalAction(0) { DurationInMilliseconds = (int)Math.Round(slotAfterStopDelay) });
            actions.Add(ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
            return new SequenceInterval(actions); 
        }
        
        /// <summary>
        /// Returns a single SequenceInterval. isReelAnticipated decides, per reel index, whether a
        /// jackpot icon on that reel lengthens the delay before the next reel. isRandomMultiplier
        /// switches the other reels to fastReelStopDelay.
        /// </summary>
        public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds, Func<int, bool> isReelAnticipated, bool isRandomMultiplier, float fastReelStopDelay, float longReelStopDelay)
        {
            // Element 0 must be a CompositeReelAnimationActivator, because its wrapped activators
            // are enumerated directly. The first AnticipateIconActivator found there, if any,
            // highlights icons for every anticipator.
            var compositeActivator = anticipatorActivators[0] as CompositeReelAnimationActivator;
            AnticipateIconActivator iconActivator = null;
            foreach (var activator in compositeActivator.WrapedActivators) {
                var anticipateIconActivator = activator as AnticipateIconActivator;
                if (anticipateIconActivator != null) {
                    iconActivator = anticipateIconActivator;
                    break;
                }
            }
            // Indexed by anticipator. successAttempts counts counted reels that show that
            // anticipator's icon, and failAttempts counts every counted reel whatever the outcome.
            // hasSolution marks anticipators whose win is already out of reach, so later reels
            // skip them.
            var successAttempts = new int[config.AnticipationIcons.Length];
            var failAttempts = new int[config.AnticipationIcons.Length];
            var hasSolution = new bool[config.AnticipationIcons.Length];
            var actions = new List<AbstractIntervalAction>();
            Vector2D velocity = new Vector2D(0, config.AnticipatedSpinSpeed);
            // Calling Stop before Play restarts the stop-reel sound from its beginning on each
            // ReelDirectionChange event, rather than leaving an instance that is already playing
            // run on.
            System.Action<int> playstop = reel => {
                var stopReelSound = sounds.GetStopReelSound(); 

                if (stopReelSound != null ) {
                    stopReelSound.Stop();
                    stopReelSound.Play();
                }
            };
            actions.Add(new FuncIntervalAction(() => engine.ReelDirectionChange += playstop));

            // The first reel waits fastReelStopDelay when a random multiplier was received,
            // otherwise the configured SpinStopDelay.
            var spinStopDelay = isRandomMultiplier ? fastReelStopDelay : spinConfig.SpinStopDelay;
            for (int i = 0; i < viewReels.Count; i++)
            {
                //Остановка каждого барабана через intervalTime
                int closureReel = i;
                // Index of this reel's delay action, kept so that delay can be swapped for
                // ContinueDurationAnticipating once an anticipator is one icon short.
                int anticipatorFailIndex = actions.Count;
                actions.Add(ActionPlans.Delay(spinStopDelay));
                // The delay chosen here applies to the next reel, not this one. For example, if
                // reel 2 is anticipated by the jackpot panel and shows a jackpot icon, reel 3
                // waits longReelStopDelay.
                if (isReelAnticipated(i) && Slot113Helper.IsJackpotIconOnReel(viewReels,i))
                {
                    spinStopDelay = longReelStopDelay;
                }
                else if (isRandomMultiplier)
                {
                    spinStopDelay = fastReelStopDelay;
                }
                else
                {
                    spinStopDelay = spinConfig.SpinStopDelay;
                }
                actions.Add(new FuncIntervalAction(() => engine.Stop(closureReel, viewReels[closureReel])));
                // Position right after this reel's Stop action. The acceleration sequence is
                // inserted here so it runs before any other waits added for this reel.
                int anticipatorLoseAttemptIndex = actions.Count;
                
                for (int j = 0; j < config.AnticipationIcons.Length; j++) {
                    // A reel is counted only for anticipators that are still undecided and list
                    // reel i in their AnticipationReels.
                    if (!hasSolution[j] && System.Array.IndexOf(config.AnticipationReels[j], i) != -1) {
                        //Если индекс барабана был учтен у антиципатора
                        failAttempts[j]++;
                        int closureAnticipator = j;
                        // If earlier reels already gave MinIconsForWin[0] - 1 icons, this reel
                        // waits ContinueDurationAnticipating instead of the normal delay. With a
                        // minimum of 3, every counted reel after two hits waits longer. The
                        // threshold here always uses the first MinIconsForWin entry.
                        if (successAttempts[closureAnticipator] >= config.MinIconsForWin[0] - 1) {
                            actions[anticipatorFailIndex] = ActionPlans.Delay((float)config.ContinueDurationAnticipating);
                        }
                        if (viewReels[i].Contains(config.AnticipationIcons[j])) {
                            var iconClosure = j;
                            successAttempts[closureAnticipator]++;
                            // Reaching exactly one icon below the minimum starts anticipation
                            // once. After this reel stops, the activator starts, the acceleration
                            // sound plays, and every later reel switches to AnticipatedSpinSpeed
                            // for AcceleratedDuration.
                            if (successAttempts[closureAnticipator] == config.MinIconsForWin[0] - 1) {
                                var seqList = new List<AbstractIntervalAction>();
                                seqList.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                seqList.Add(new FuncIntervalAction(
                                    delegate {
                                        anticipatorActivators[iconClosure].Start(4, closureAnticipator, config.AnticipationIcons[closureAnticipator],
                                            config.AnticipationIcons[closureAnticipator]);
                                    }));
                                seqList.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                                seqList.Add(new FuncIntervalAction(
                                    delegate {
                                        for (int k = closureReel + 1; k < engine.ReelConfig.ReelCount; k++) {
                                            engine.ChangeVelocity(k, velocity, (float)config.AcceleratedDuration);
                                        }
                                    }));
                                actions.Insert(anticipatorLoseAttemptIndex, new SequenceInterval(seqList));
                            }
                            else {
                                // Hits below or above the threshold only wait for this reel to
                                // stop before the highlight.
                                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            }
                            actions.Add(new FuncIntervalAction(
                                delegate {
                                    // Highlights the first row that holds the anticipation icon on
                                    // this reel and plays this reel's anticipator sound. A null
                                    // iconActivator skips the highlight but not the sound.
                                    if (iconActivator != null) {
                                        var list = viewReels[closureReel];
                                        int icon = config.AnticipationIcons[closureAnticipator];
                                        int sourcePos = list.IndexOf(icon);
                                        iconActivator.Start(closureReel, sourcePos, icon, icon);
                                    }
                                    var anticipatorSound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);

                                    if (anticipatorSound != null) {
                                        anticipatorSound.Play();
                                    }
                                }));
                        }
                        else if (config.AnticipationReels[j].Length - failAttempts[j] + successAttempts[closureAnticipator] < config.MinIconsForWin[0]) {
                            // This branch is reached when the remaining reels cannot supply enough
                            // icons, where remaining = listed reels - counted reels + hits. For
                            // example, 5 listed, 4 counted and 1 hit give 5 - 4 + 1 = 2, which is
                            // below a minimum of 3. Cancellation is added only after at least one
                            // hit.
                            if (successAttempts[closureAnticipator] != 0) {
                                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                                var iconClosure = j;
                                bool isLose = successAttempts[j] < config.MinIconsForWin[0];
                                actions.Add(new FuncIntervalAction(delegate {
                                    // Stops the activator and the anticipator sound on every reel
                                    // of this anticipator, not only on the reels that have already
                                    // stopped.
                                    for (int k = 0; k < config.AnticipationReels[closureAnticipator].Length; k++) {
                                        if (isLose) {
                                            anticipatorActivators[iconClosure].Stop(config.AnticipationReels[closureAnticipator][k],
                                                closureAnticipator, config.AnticipationIcons[closureAnticipator], closureAnticipator);
                                        }
                                        var anticipatorSound = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][k], closureAnticipator); 
                                        
                                        if (anticipatorSound != null ) {
                                            anticipatorSound.Stop();
                                        } 
                                    }
                                }));
                            }
                            // Marked as decided even with zero hits, so this anticipator is
                            // ignored for the remaining reels.
                            hasSolution[j] = true;
                        }

                    }
                }

            }
            // Cleanup runs only after the whole slot has stopped.
            actions.Add(ActionPlans.Spin.WaitForSlotStop(engine));
            actions.Add(new FuncIntervalAction(
                delegate {
                    // Stops anticipator sounds for every anticipator and reel, which also covers
                    // anticipations that reached a win and were never cancelled.
                    for (int i = 0; i < config.AnticipationIcons.Length; i++) {
                        for (int j = 0; j < config.AnticipationReels[i].Length; j++) {
                            var anticipatorSound = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i); 
                            if (anticipatorSound != null ) {
                                anticipatorSound.Stop();
                            } 
                        }
                    }                    
                    foreach (var activator in compositeActivator.WrapedActivators) {
                        var iconActivatorWh = activator as AnticipateIconActivator;
                        if (iconActivatorWh == null) {
                            // Non-icon activators are stopped on the reels of anticipator 0 only,
                            // with -1 as the last argument.
                            for (int j = 0; j < config.AnticipationReels[0].Length; j++) {
                                activator.Stop(config.AnticipationReels[0][j], 0, config.AnticipationIcons[0], -1);
                            }
                        }
                    }
                }));
            // The acceleration sound is stopped next, and the last action removes the
            // direction-change handler added by the first action.
            actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            actions.Add(new FuncIntervalAction(() => engine.ReelDirectionChange -= playstop));
            return new SequenceInterval(actions);
        }
    }
}
