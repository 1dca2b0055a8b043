/*
 * Builds the action plans that stop the reels and show line wins for this machine. During respins,
 * switched on through IsRespins from outside, the line-win sequence plays wilds, then line
 * animations with their sound, then wilds again. It ends by sending SpinPressed to start the next
 * spin, unless IsSkip was set in the meantime. The anticipated stop plan lands the reels one by
 * one, stretching delays and speeding up later reels while anticipation icons can still make a
 * win. It highlights each landed anticipation icon and fades the start-spin sound at the end.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using Slots.Common;
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class CabaretRougeActionPlanBuilder : BaseActionPlanBuilder
    {
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Read only when a line sequence is built, which is where respin and normal plans part
        /// ways.
        /// </summary>
        public bool IsRespins { get; set; }
        public bool IsSkip { get; set; }

        public CabaretRougeActionPlanBuilder(ReelEngine engine, ILineModel lineModel, ReelsEngine.ReelsSceneObjects.IReelsLinesObject lineRenderer, string animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, 
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
            IEventAggregator eventAggregator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Left empty, so no wild animations are added per win line.
        /// </summary>
        protected override void InsertWildAnimations(List<List<int>> viewReels,
            List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
            AnimationLinesDataItem item, int closureReel, int wildPosition, int wildIndex, int lineIndex)
        {
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            if (IsRespins)
            {
                // Reset when the respin plan is built, so a skip from an earlier respin cannot
                // block this one.
                IsSkip = false;

                var actions = new List<AbstractIntervalAction>();
                actions.Add(new ParallelInterval(startWilds));
                actions.Add(new ParallelInterval(ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations,
                            WildIcons, WildEnumerator, viewReels, wildActivator), ActionPlans.Sounds.StartLineSound(engine, data, animationName,
                            config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
                actions.Add(new ParallelInterval(stopWilds));
                // The lambda reads IsSkip when it runs at the end of the sequence, so a skip
                // message that arrives during the animations still stops the automatic
                // SpinPressed.
                actions.Add(new FuncIntervalAction(() =>
                {
                    if (IsSkip == false)
                    {
                        _eventAggregator.SendMessageAsync<SpinPressed>();
                    }
                }));

                return actions;
            }

            return base.MakeRegularLineSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
        }

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
            });
        }

        /// <summary>
        /// Every anticipation icon is judged against MinIconsForWin[0]. The whole plan is built up
        /// front from viewReels, the symbols each reel is stopped on, so every count below is known
        /// before any reel stops. Closures capture copies of the loop indexes.
        /// </summary>
        public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config,
            ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
        {
            // The first anticipator activator must be a composite; its first wrapped
            // AnticipateIconActivator, if there is one, highlights the landed icons.
            var compositeActivator = anticipatorActivators[0] as CompositeReelAnimationActivator;

            AnticipateIconActivator iconActivator = null;

            foreach(var activator in compositeActivator.WrapedActivators)
            {
                var specificIconActivator = activator as AnticipateIconActivator;

                if(specificIconActivator != null)
                {
                    iconActivator = specificIconActivator;
                    break;
                }
            }

            // Kept per anticipation icon: how many reels so far show it, how many eligible reels
            // have been processed, and whether it can no longer win and is skipped from then on.
            var countIcons = new int[config.AnticipationIcons.Length];
            var countIconsInReels = new int[config.AnticipationIcons.Length];
            var isNeedStopAntic = new bool[config.AnticipationIcons.Length];

            var action = new List<AbstractIntervalAction>();

            Vector2D velocity = new Vector2D(0, (float)config.AnticipatedSpinSpeed);

            // Restarts the stop-reel sound on each ReelDirectionChange. It is added at the start
            // of the plan and removed at its end, so those two actions must stay paired.
            Action<int> playstop = (reel) =>
            {
                var stopSound = sounds.GetStopReelSound();
                if (stopSound != null)
                {
                    stopSound.Stop();
                    stopSound.Play();
                }
            };

            var func = new FuncIntervalAction(() => { engine.ReelDirectionChange += playstop; });
            action.Add(func);

            for (int i = 0; i < viewReels.Count; i++)
            {
                int closureReel = i;

                // Index of this reel's delay, so it can later be swapped for the longer
                // anticipating delay.
                int iteration = action.Count;
                action.Add(ActionPlans.Delay((float)spinConfig.SpinStopDelay)); // Задержка перед остановкой барабана

                func = new FuncIntervalAction(() => { engine.Stop(closureReel, viewReels[closureReel]); });
                action.Add(func);

                // The slot right after this reel's Stop call; the acceleration sequence is
                // inserted here so it runs before anything else queued for the reel.
                int position = action.Count;

                for (int j = 0; j < config.AnticipationIcons.Length; j++)
                {
                    if (!isNeedStopAntic[j] && Array.IndexOf(config.AnticipationReels[j], i) !=-1) // Если мы на ресле в котором могут быть анти-иконки
                    {
                        countIconsInReels[j]++;

                        int closureAnticipator = j;

                        if (countIcons[closureAnticipator] >= config.MinIconsForWin[0] - 1) // Если иконок, больше чем можно добавить для выигрыша, не учитывая текущую
                        {
                            // With MinIconsForWin[0] at 3, once two icons have landed, each later
                            // eligible reel waits ContinueDurationAnticipating instead of
                            // SpinStopDelay before stopping.
                            action[iteration] = ActionPlans.Delay((float)config.ContinueDurationAnticipating);
                        }

                        if (viewReels[i].Contains(config.AnticipationIcons[j])) // Если есть иконка антисипации
                        {
                            int closureIconPos = j;
                            countIcons[closureAnticipator]++;
                            if (countIcons[closureAnticipator] == config.MinIconsForWin[0] - 1) // Если это предпоследняя иконка
                            {
                                // Waits for this reel to stop, starts the activator for this
                                // anticipation icon, plays the acceleration sound and speeds up
                                // every reel after this one for AcceleratedDuration.
                                var sequence = new List<AbstractIntervalAction>();
                                sequence.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                func = new FuncIntervalAction(() =>
                                {
                                    anticipatorActivators[closureIconPos].Start(4, closureAnticipator, config.AnticipationIcons[closureAnticipator], config.AnticipationIcons[closureAnticipator]);
                                });
                                sequence.Add(func);
                                sequence.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                                func = new FuncIntervalAction(() => {
                                    for (int l = closureReel + 1; l < engine.ReelConfig.ReelCount; l++)
                                    {
                                        engine.ChangeVelocity(l, velocity, (float)config.AcceleratedDuration);
                                    }
                                });
                                sequence.Add(func);

                                action.Insert(position, new SequenceInterval(sequence));
                            }
                            else
                            {
                                action.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            }

                            // Highlights the first row of this reel that shows the icon and plays
                            // that reel's anticipation sound.
                            func = new FuncIntervalAction(() => {
                                if (iconActivator != null)
                                {
                                    var reelIcons = viewReels[closureReel];
                                    var icon = config.AnticipationIcons[closureAnticipator];
                                    var iconPosition = reelIcons.IndexOf(icon);

                                    iconActivator.Start(closureReel, iconPosition, icon, icon);
                                }

                                var antickSound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                if (antickSound != null)
                                {
                                    antickSound.Play();
                                }
                                });

                            action.Add(func);
                        }
                        else if (config.AnticipationReels[j].Length - countIconsInReels[j] + countIcons[closureAnticipator] < config.MinIconsForWin[0]) // Если при остановке этого весь набор уже не полность
                        {
                            // Example: eligible reels 0, 2 and 4 with 3 needed, an icon on reel 0
                            // and none on reel 2 give 3 - 2 + 1 = 2, which is below 3. If any icon
                            // had landed, the plan then waits for this reel, stops the
                            // acceleration sound, and stops the activator and sounds on all
                            // eligible reels.
                            if (countIcons[closureAnticipator] != 0)
                            {
                                action.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                action.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                                int closureIconPos = j;
                                // Fixed while the plan is built, not when the action runs.
                                bool isLose = countIcons[j] < config.MinIconsForWin[0];
                                func = new FuncIntervalAction(() => {
                                    for (int k = 0; k < config.AnticipationReels[closureAnticipator].Length; k++)
                                    {
                                        if (isLose)
                                        {
                                            anticipatorActivators[closureIconPos].Stop(config.AnticipationReels[closureAnticipator][k], closureAnticipator, config.AnticipationIcons[closureAnticipator], closureAnticipator);
                                        }

                                        var antickSound = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][k], closureAnticipator);
                                        if (antickSound != null)
                                        {
                                            antickSound.Stop();
                                        }
                                    }
                                });

                                action.Add(func);
                            }
                            // Marks the icon as settled, so later reels ignore it, including the
                            // longer delay.
                            isNeedStopAntic[j] = true;
                        }
                    }
                }
            }

            // After every reel has stopped, all anticipation sounds stop and the wrapped
            // activators other than AnticipateIconActivator stop on the first icon's eligible
            // reels, so landed icons keep their highlight.
            action.Add(ActionPlans.Spin.WaitForSlotStop(engine));
            func = new FuncIntervalAction(() =>
            {
                for (int j = 0; j < config.AnticipationIcons.Length; j++)
                {
                    for (int i = 0; i < config.AnticipationReels[j].Length; i++)
                    {
                        var antickSound = sounds.GetAnticipatorSound(config.AnticipationReels[j][i], j);
                        if (antickSound != null)
                        {
                            antickSound.Stop();
                        }
                    }
                }

                foreach (var activator in compositeActivator.WrapedActivators)
                {
                    if (activator is AnticipateIconActivator == false)
                    {
                        for (int i = 0; i < config.AnticipationReels[0].Length; ++i)
                        {
                            activator.Stop(config.AnticipationReels[0][i], 0, config.AnticipationIcons[0], -1);
                        }
                    }
                }
                
            });
            action.Add(func);
            action.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            // Removes the handler that was added at the start of the plan.
            func = new FuncIntervalAction(() => engine.ReelDirectionChange -= playstop);
            action.Add(func);

            return new SequenceInterval(action);
        }
    }
}
