/*
 * Builds the reel animation plans for a slot with re-spins: the start plan and, through
 * CheckAnticipationsBehavior, the stop plan that follows each spin result. _previousReSpins
 * carries the last known re-spin count between calls. The constructor seeds it from the game
 * response, and CheckAnticipationsBehavior overwrites it with the current count when anticipation
 * is enabled. A non-zero count makes BuildStartSpinPlan use the re-spin start path instead of the
 * base one. Auto-spin start and end events arriving through the event aggregator decide whether
 * the start-spin sound loops. The companion component creates the builder with the response
 * wrapper captured in Load, and calls Unload from Unsubscribe to drop the builder's listener
 * registration.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common;
using System;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.Lines;
using AutoSpinEvents = ZALVETIA.Machines.Slot.Events.AutoSpinEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot62
{
    /// <summary>
    /// The builder registers itself with the event aggregator in its constructor, and only Unload
    /// removes that registration.
    /// </summary>
    internal class ReSpinActionPlanBuilder : BaseActionPlanBuilder, IListener<AutoSpinEvents.Start>, IListener<AutoSpinEvents.End>
    {
        private ResponseWrapper _responseWrapper;
        /// <summary>
        /// Re-spin count of the spin before the one being planned; zero sends BuildStartSpinPlan to
        /// the base plan.
        /// </summary>
        private int _previousReSpins = 0;
        /// <summary>
        /// When the current reSpinCount equals this value, the anticipation stop is chosen before
        /// the bonus-state check is reached.
        /// </summary>
        private int _maxReSpinsQuantity;
        /// <summary>
        /// Set and cleared only by the auto-spin event handlers; while true, the looping start-spin
        /// sound is left out of re-spin starts.
        /// </summary>
        private bool _isAutoSpin;
        private readonly IEventAggregator _eventAggregator;

        public ReSpinActionPlanBuilder(IEventAggregator eventAggregator, ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, 
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, 
            IWildEnumerator wildEnumerator, ResponseWrapper responseWrapper, int maxReSpinsQuantity)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator,
                featureActivator, wildIcons, wildEnumerator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.AddListener(this);
            _responseWrapper = responseWrapper;
            _maxReSpinsQuantity = maxReSpinsQuantity;
            // Seeding from lastSpinResult lets the first start plan built by this instance treat a
            // re-spin already recorded in the response as in progress.
            _previousReSpins = _responseWrapper.GameResponse.lastSpinResult.reSpinCount;
        }

        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, 
            IAnticipationConfig anticipatorConfig)
        {
            // With no wrapper or no re-spin pending, the ordinary start sequence from the base
            // class is used unchanged.
            if (_responseWrapper == null || _previousReSpins == 0)
            {
                return base.BuildStartSpinPlan(config, sounds, anticipatorConfig);
            }

            // The steps run in sequence, so wild and anticipator animations stop and lines clear
            // before the reels start accelerating.
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            actions.Add(BuildStopWildPlan());
            actions.Add(BuildStopAnticipatorAnimations(anticipatorConfig));
            actions.Add(ActionPlans.Line.ClearLines(lineRenderer));

            // Because && binds tighter than ||, each half checks one source: lastSpinResult when
            // no SpinResult exists yet, otherwise SpinResult. The start sound loops only with zero
            // free spins and outside auto-spin.
            if (_responseWrapper.SpinResult == null && _responseWrapper.GameResponse.lastSpinResult.freeSpins == 0 ||
                _responseWrapper.SpinResult != null && _responseWrapper.SpinResult.freeSpins == 0)
            {
                if (!_isAutoSpin)
                {
                    actions.Add(ActionPlans.Sounds.PlayLooping(sounds.GetStartSpinSound()));
                }
            }

            // This looping acceleration sound is stopped later by BuildStopReSpinPlan or at the
            // end of AnticipationSpinStop.
            actions.Add(ActionPlans.Sounds.PlayLooping(sounds.GetReelAccelerationSound()));
            actions.Add(ActionPlans.Spin.ReSpinStart(engine, config.SpinStartDelay, 
                new Evtero.Vector2D(0, config.SpinSpeed), config.AccelerationDuration, anticipatorConfig, 
                anticipatorActivator));

            return new SequenceInterval(actions);
        }

        /// <summary>
        /// Chooses the stop plan in a fixed order: maximum re-spins reached, then bonus state or a
        /// finished series, then the default. Each of these paths stores the current count for the
        /// next start plan. Example with max 3: counts 1, 2 and 3 get the anticipation stop, and a
        /// following 0 after 3 gets the re-spin stop.
        /// </summary>
        public override AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels, 
            IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            if (!spinConfig.UseAnticipation)
            {
                // This path leaves _previousReSpins untouched, so the next start plan still sees
                // the older count.
                return BuildStopRegularSpinPlan(viewReels, spinConfig, sounds);
            }

            if (_responseWrapper.SpinResult.reSpinCount == _maxReSpinsQuantity)
            {
                _previousReSpins = _responseWrapper.SpinResult.reSpinCount;
                return BuildStartReSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
            }

            // A series has just ended when the previous count was positive and the current one is
            // zero.
            if ((_responseWrapper.CurrentSpinsState == SpinsState.Bonus) ||
                (_previousReSpins > 0 && _responseWrapper.SpinResult.reSpinCount == 0))
            {
                _previousReSpins = _responseWrapper.SpinResult.reSpinCount;
                return BuildStopReSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
            }

            _previousReSpins = _responseWrapper.SpinResult.reSpinCount;
            return BuildStartReSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
        }

        /// <summary>
        /// Stops the reels through ReSpinStop, then cuts the acceleration sound and fades the
        /// start-spin sound, in that order.
        /// </summary>
        protected virtual AbstractIntervalAction BuildStopReSpinPlan(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, 
            ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                ActionPlans.Spin.ReSpinStop(engine, spinConfig.SpinStopDelay, 
                    viewReels, sounds, anticipatorActivator),
                ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
            });
        }

        /// <summary>
        /// Stops the reels with the anticipation sequence, then fades the start-spin sound.
        /// </summary>
        protected virtual AbstractIntervalAction BuildStartReSpinPlan(List<List<int>> viewReels, IAnticipationConfig anticipationConfig,
            ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                AnticipationSpinStop(engine, viewReels, anticipationConfig, spinConfig,
                    anticipatorActivator,sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
            });
        }

        /// <summary>
        /// Builds one flat action list. Each reel gets a delay slot and a stop call, and follow-up
        /// sequences are inserted right after that stop call, so the next reel's delay waits for
        /// them. Two engine handlers are attached by the first actions and detached by the last
        /// one, so they live only while the plan runs.
        /// </summary>
        protected virtual AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, 
            ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
        {
            // Per-anticipation state, indexed like AnticipationIcons: reels matched so far,
            // configured reels visited so far, and whether a win is already out of reach.
            int[] currentAnticipationsForReel = new int[config.AnticipationIcons.Length];
            int[] hodingeIconsForAnticipation = new int[config.AnticipationIcons.Length];
            var isLoseForCurrentAnticipationEx = new bool[config.AnticipationIcons.Length];
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            Evtero.Vector2D dampingVelocity = new Evtero.Vector2D(0, config.AnticipatedSpinSpeed);

            // Handles ReelDirectionChange; the reel index is ignored and the stop-reel sound plays
            // on every call.
            Action<int> playstop = reel =>
            {
                var soundPlayer = sounds.GetStopReelSound();
                if (soundPlayer != null) soundPlayer.Play();
            }; // play sound on stop reel if we in slowing down

            actions.Add(new FuncIntervalAction(() => { engine.ReelDirectionChange += playstop; }));

            // Stops the index-2 activator's animation on each reel as it stops, ending the
            // animations started in the re-spin branch below.
            Action<int> stopReelAnticipationAnimation = reel => anticipatorActivators[2].Stop(reel, 0, -1,
                config.AnticipationIcons[0]); // stop animation when reel stops

            actions.Add(new FuncIntervalAction(() => { engine.ReelStoped += stopReelAnticipationAnimation; }));

            for (int rInd = 0; rInd < viewReels.Count; rInd++)
            {
                int closureReel = rInd;
                // Kept so this reel's delay can later be swapped for ContinueDurationAnticipating;
                // insertions happen only at later indices, so this index stays valid.
                int indexActionForAnticipationActivate = actions.Count; // save index for future actions
                actions.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
                actions.Add(new FuncIntervalAction(() => { engine.Stop(closureReel, viewReels[closureReel]); }));
                // Insertion point just after this reel's stop call; a sequence placed here runs
                // before the next reel's delay.
                int indexActionForAccelerateReelAnimation = actions.Count;

                // In a re-spin, every reel, once stopped, slows all reels to its right and starts
                // the index-2 animation and anticipator sound on them. So later reels are slowed
                // again after each earlier reel stops.
                if (_responseWrapper.SpinResult.reSpinCount > 0)
                {
                    List<AbstractIntervalAction> reSpinActions = new List<AbstractIntervalAction>();
                    reSpinActions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                    reSpinActions.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                    reSpinActions.Add(new FuncIntervalAction(() =>
                    {
                        for (int r = closureReel + 1; r < engine.ReelConfig.ReelCount; r++)
                        {
                            engine.ChangeVelocity(r, dampingVelocity, config.AcceleratedDuration);
                            anticipatorActivators[2].Start(r, 0, -1, config.AnticipationIcons[0]);
                            var soundPlayer = sounds.GetAnticipatorSound(r, 0);
                            if (soundPlayer != null)
                                soundPlayer.Play();
                        }
                    }));
                    actions.Insert(indexActionForAccelerateReelAnimation, new SequenceInterval(reSpinActions));
                }
                else
                {
                    // Outside re-spins, each configured anticipation is evaluated for this reel.
                    for (int iIndexAnticipator = 0; iIndexAnticipator < config.AnticipationIcons.Length; iIndexAnticipator++)
                    {
                        // Entries whose icon value is 2, and anticipations already marked lost,
                        // take no part.
                        if (config.AnticipationIcons[iIndexAnticipator] == 2 ||
                            isLoseForCurrentAnticipationEx[iIndexAnticipator])
                            continue;

                        // Only reels listed in AnticipationReels for this anticipation are counted
                        // toward it.
                        if (Array.IndexOf(config.AnticipationReels[iIndexAnticipator], rInd) == -1)
                            continue;

                        (hodingeIconsForAnticipation[iIndexAnticipator])++;
                        int closureAnticipator = iIndexAnticipator;

                        // If the matches before this reel already reach MinIconsForWin[0] - 1,
                        // this reel waits the longer delay. Example with 3: after two matching
                        // reels, each later configured reel gets ContinueDurationAnticipating.
                        if (currentAnticipationsForReel[closureAnticipator] >= config.MinIconsForWin[0] - 1)
                        {
                            actions[indexActionForAnticipationActivate] = ActionPlans.Delay(config.ContinueDurationAnticipating);
                        }

                        // Matches when the icon appears anywhere in the reel's visible column.
                        if (viewReels[rInd].Contains(config.AnticipationIcons[iIndexAnticipator])) // is reel match
                        {
                            currentAnticipationsForReel[closureAnticipator]++;
                            // Only the match that brings the count to one short of a win inserts
                            // the slowdown of all later reels; other matches just wait for the
                            // reel to stop.
                            if (currentAnticipationsForReel[closureAnticipator] == config.MinIconsForWin[0] - 1)
                            {
                                List<AbstractIntervalAction> actionAccelerate = new List<AbstractIntervalAction>();
                                actionAccelerate.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                actionAccelerate.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                                actionAccelerate.Add(new FuncIntervalAction(() =>
                                {
                                    for (int r = closureReel + 1; r < engine.ReelConfig.ReelCount; r++)
                                    {
                                        engine.ChangeVelocity(r, dampingVelocity, config.AcceleratedDuration);
                                    }
                                }));
                                actions.Insert(indexActionForAccelerateReelAnimation, new SequenceInterval(actionAccelerate));
                            }
                            else
                            {
                                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            }

                            int indexCp = iIndexAnticipator;
                            // Once the reel has stopped, the activator at this anticipation's
                            // index starts its animation there and the matching anticipator sound
                            // plays.
                            actions.Add(new FuncIntervalAction(() =>
                            {
                                anticipatorActivators[indexCp].Start(closureReel, closureAnticipator, -1,
                                    config.AnticipationIcons[closureAnticipator]);
                                var soundPlayer = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                if (soundPlayer != null)
                                    soundPlayer.Play();
                            }));
                        }
                        else if (config.AnticipationReels[iIndexAnticipator].Length - hodingeIconsForAnticipation[iIndexAnticipator]
                            + currentAnticipationsForReel[closureAnticipator] < config.MinIconsForWin[0])
                        {
                            // if we already lose - stop current anticipation animations
                            if (currentAnticipationsForReel[closureAnticipator] != 0)
                            {
                                // Runs only if earlier matches started animations: after this reel
                                // stops, the acceleration sound is cut.
                                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                                int icp = iIndexAnticipator;
                                // Captured when the plan is built, so the closure uses the count
                                // reached at this reel, not a value at run time.
                                bool isLose = currentAnticipationsForReel[iIndexAnticipator] < config.MinIconsForWin[0];
                                actions.Add(new FuncIntervalAction(() =>
                                {
                                    // Stops animations and sounds on every reel configured for
                                    // this anticipation, including reels that have not stopped
                                    // yet.
                                    for (int i = 0; i < config.AnticipationReels[closureAnticipator].Length; i++)
                                    {
                                        if (isLose)
                                        {
                                            anticipatorActivators[icp].Stop(config.AnticipationReels[closureAnticipator][i],
                                            closureAnticipator, -1, config.AnticipationIcons[closureAnticipator]);
                                        }
                                        var soundPlayer = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][i], closureAnticipator);
                                        if (soundPlayer != null)
                                            soundPlayer.Stop();
                                    }
                                }));
                            }

                            // Set when the reels left unvisited plus the matches so far fall short
                            // of MinIconsForWin[0]. Example: 5 configured reels, 3 visited, 0
                            // matched, minimum 3: 5 - 3 + 0 = 2 < 3.
                            isLoseForCurrentAnticipationEx[iIndexAnticipator] = true;
                        }
                    }
                }
            }

            // After every reel has stopped, all anticipation sounds on configured reels and the
            // acceleration sound are silenced, and then the direction and stop handlers are removed.
            actions.Add(ActionPlans.Spin.WaitForSlotStop(engine));
            actions.Add(new FuncIntervalAction(() =>
            {
                for (int i = 0; i < config.AnticipationIcons.Length; i++)
                {
                    for (int j = 0; j < config.AnticipationReels[i].Length; j++)
                    {
                        var soundPlayer = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i);
                        if (soundPlayer != null)
                            soundPlayer.Stop();
                    }
                }
            }));
            actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            // Detached last so neither handler stays on the engine after this plan finishes.
            actions.Add(new FuncIntervalAction(() => { engine.ReelDirectionChange -= playstop; engine.ReelStoped -= stopReelAnticipationAnimation; }));

            return new SequenceInterval(actions);
        }

        public void Handle(AutoSpinEvents.Start message)
        {
            _isAutoSpin = true;
        }

        public void Handle(AutoSpinEvents.End message)
        {
            _isAutoSpin = false;
        }

        /// <summary>
        /// Removes the aggregator registration made in the constructor; called from the component's
        /// Unsubscribe.
        /// </summary>
        public void Unload()
        {
            _eventAggregator.RemoveListener(this);
        }
    }

    /// <summary>
    /// Load must run before ProcessEnvironment, because the builder's constructor reads the
    /// wrapper's game response.
    /// </summary>
    internal class ReSpinActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private ResponseWrapper _responseWrapper;
        private readonly int _maxReSpinsQuantity;

        public ReSpinActionPlanBuilderComponent(int maxReSpinsQuantity)
        {
            _maxReSpinsQuantity = maxReSpinsQuantity;
        }

        public override void ProcessEnvironment()
        {
            MachineEnvironment.AbstractActionPlanBuilder = new ReSpinActionPlanBuilder(MachineEnvironment.EventAggregator, MachineEnvironment.ReelEngine,
                    MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName,
                    MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator,
                    _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _responseWrapper, _maxReSpinsQuantity);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        public override void Unsubscribe()
        {
            if (MachineEnvironment != null && MachineEnvironment.AbstractActionPlanBuilder != null)
            {
                // The cast skips unloading when the environment holds a builder of another type.
                var actionBuilder = MachineEnvironment.AbstractActionPlanBuilder as ReSpinActionPlanBuilder;
                if (actionBuilder != null)
                {
                    actionBuilder.Unload();
                }
            }

            base.Unsubscribe();
        }
    }
}
