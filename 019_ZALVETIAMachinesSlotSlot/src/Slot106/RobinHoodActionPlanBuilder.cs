/*
 * Builds the timed action sequences that stop a normal spin, start a respin and stop a respin on
 * these reels. Each reel's stop, speed change, anticipation highlight and sound becomes an
 * interval action, and the actions run in order. The stop plans read the shared
 * RobinHoodReelParams, whose Character, WildId and With2WildReels decide which reels get an
 * anticipation phase. Both respin plans skip reels flagged in stickedMap. The start plan runs its
 * sequence alongside a wait that ends once every non-sticked reel reports acceleration.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot106
{
    internal class RobinHoodActionPlanBuilder : BaseActionPlanBuilder
    {
        
        public RobinHoodActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, RobinHoodRespinsAnticipationActivator anticipationActivator, RobinHoodReelParams parameters) 
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _anticipationActivator = anticipationActivator;
            _parameters = parameters;
        }

        /// <summary>
        /// For each reel this adds an optional speed-up phase, a delayed stop, the stop-anticipator
        /// animations and a sound choice. Once all reels have stopped, it clears the respin
        /// highlights and ends the acceleration and start-spin sounds.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>(engine.ReelConfig.ReelCount);

            bool onlyFinal = true;

            for (int i = 0; i < engine.ReelConfig.ReelCount; i++)
            {
                // A copy per iteration, so each lambda captures its own index instead of the
                // shared loop variable.
                var reel = i;

                // Only the last reel can get the speed-up. It happens outside the two-wild mode,
                // when IsRespin finds the two reels before it fully covered by the character or
                // wild.
                if (i == engine.ReelConfig.ReelCount - 1 && !_parameters.With2WildReels && IsRespin(viewReels, _parameters))
                {
                    actions.Add(Discrete(
                        anticipationConfig.ContinueDurationAnticipating,
                        () =>
                        {
                            _anticipationActivator.Start(reel);

                            engine.ChangeVelocity(reel, new Vector2D(0, (float)anticipationConfig.AnticipatedSpinSpeed), (float)anticipationConfig.AcceleratedDuration);
                            sounds.GetReelAccelerationSound().Play();
                        }));
                }

                actions.Add(Discrete(
                    spinConfig.SpinStopDelay,
                    () => engine.Stop(reel, viewReels[reel])));

                actions.Add(BuildStopAnticipatorAnimations(anticipationConfig));

                // onlyFinal stays true only while every reel so far contains icon id 1. Once one
                // reel lacks it, all later reels take the else branch. Example: reels 0 and 1
                // contain it and reel 2 does not, so reels 0 and 1 start anticipator 0 and reels 2
                // onward play the plain stop sound.
                if ((onlyFinal &= viewReels[i].Contains(1)))
                {
                    actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Play(sounds.GetAnticipatorSound(reel, 0)));
                    actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));

                    actions.Add(new FuncIntervalAction(() => anticipatorActivator[0].Start(reel, 0, 0, 0), true));
                }
                else
                {
                    actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Play(sounds.GetStopReelSound()));
                    actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                }
            }

            actions.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForSlotStop(engine));
            actions.Add(new FuncIntervalAction(() => _anticipationActivator.StopAll(), true));

            actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));

            return new SequenceInterval(actions);
        }

        public AbstractIntervalAction BuildStopRespinPlan(bool[]stickedMap, int respin, List<List<int>> viewReels, List<Line> winLines, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            var onlyFinal = true;
            for (int i = 0; i < _parameters.RespinnedReels.Count; i++)
            {
                if (stickedMap[i]) continue;

                var reel = i;

                // `|` on two bools. On a later respin every free reel gets the anticipation phase.
                // On respin 0 the first free reel always does, because onlyFinal starts true.
                if (respin > 0 | onlyFinal)
                {
                    actions.Add(
                        Discrete(
                            anticipationConfig.ContinueDurationAnticipating,
                            () =>
                            {
                                _anticipationActivator.Start(reel);

                                engine.ChangeVelocity(reel, new Vector2D(0, (float)anticipationConfig.AnticipatedSpinSpeed), (float)anticipationConfig.AcceleratedDuration);
                                sounds.GetReelAccelerationSound().Play();
                            }));
                }

                // This is updated after the check, so a reel's symbols affect only the reels after
                // it. Example: on respin 0 with reels 0 and 2 free, if reel 0 shows neither
                // character nor wild, reel 2 stops without anticipation.
                onlyFinal = onlyFinal && (viewReels[reel].Contains(_parameters.Character) || viewReels[reel].Contains(_parameters.WildId));

                actions.Add(Discrete(
                    spinConfig.SpinStopDelay,
                    () => engine.Stop(reel, viewReels[reel])));

                actions.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForStopReel(engine, reel));
                actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Play(sounds.GetStopReelSound()));

                actions.Add(new FuncIntervalAction(() => _anticipationActivator.StopAll(), true));
            }

            return new SequenceInterval(actions);
        }

        public AbstractIntervalAction BuildStartRespinPlan(bool[] stickedMap, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>(engine.ReelConfig.ReelCount);

            // Holds one bit per respinned reel. Sticked reels are cleared below, and each
            // ReelAccelerated event clears its reel's bit. Example: three reels with reel 1
            // sticked turn 0b111 into 0b101, and the accelerations of reels 0 and 2 bring it to
            // zero.
            int reelAccelerateMask = (1 << _parameters.RespinnedReels.Count) - 1;

            int reelCounter = 0;
            for (int i = 0; i < _parameters.RespinnedReels.Count; i++)
            {
                //Skip sticked reels
                if (stickedMap[i])
                {
                    reelAccelerateMask &= ~(1 << i);
                    continue;
                }

                var reel = i;

                // Only the first free reel triggers the highlight and the acceleration sound, and
                // it does so without delay.
                if (reelCounter++ == 0)
                {
                    actions.Add(new FuncIntervalAction(
                        () =>
                        {
                            _anticipationActivator.Start(reel);

                            sounds.GetReelAccelerationSound().Play();
                        }, 
                        true));
                }

                actions.Add(Discrete(
                    spinConfig.SpinStartDelay,
                    () => engine.Start(reel, new Vector2D(0, (float)spinConfig.SpinSpeed), (float)spinConfig.AccelerationDuration)));
            }    

            var wait = new EmptyIntervalAction(0) { DurationInMilliseconds = int.MinValue };

            // Declared before it is assigned so the lambda can unsubscribe itself once all bits
            // are clear.
            Action<int> accelerated = null;

            accelerated = reel =>
            {
                reelAccelerateMask &= ~(1 << reel);

                // Events for reels whose bit is already clear leave the mask unchanged. If every
                // reel was sticked, the mask is zero from the start and the wait ends on the first
                // ReelAccelerated event.
                if (reelAccelerateMask != 0) return;

                wait.End();
                engine.ReelAccelerated -= accelerated;
            };
            engine.ReelAccelerated += accelerated;

            return new ParallelInterval(new SequenceInterval(actions), wait);
        }

        /// <summary>
        /// Requires at least three reels. An empty column counts as matching, because All is true
        /// on empty input.
        /// </summary>
        private static bool IsRespin(List<List<int>> viewReels, RobinHoodReelParams parameters)
        {
            return viewReels[viewReels.Count - 2].All(x => x == parameters.Character || x == parameters.WildId) && viewReels[viewReels.Count - 3].All(x => x == parameters.Character || x == parameters.WildId);
        }

        private static AbstractIntervalAction Discrete(int delay, Action action)
        {
            var result = new DiscreteIntervalAction<int>().WithParameters(delay, 0);
            result.ValueChange += i => action();
            return result;
        }

        private readonly RobinHoodRespinsAnticipationActivator _anticipationActivator;
        private readonly RobinHoodReelParams _parameters;
    }
}
