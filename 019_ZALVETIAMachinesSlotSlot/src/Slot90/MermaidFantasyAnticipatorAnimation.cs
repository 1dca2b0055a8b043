/*
 * Builds the stop sequence for an anticipated spin as one flat list of actions, stopping reels in
 * order and deciding per anticipation group whether it is still live. For each group it counts how
 * many of its reels have stopped and how many of them show its icon, and when one icon short of
 * MinIconsForWin[0] it speeds up the later reels and starts the group's activator and sound. A
 * group that can no longer reach the minimum has its effects stopped and is dropped. A handler on
 * ReelDirectionChange restarts the reel-stop sound during the sequence, and the last action
 * removes it.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    internal class MermaidFantasyAnticipatorAnimation
    {
        public static AbstractIntervalAction AnticipationSpinStop(ReelsEngine.ReelEngine engine, List<List<int>> viewReels,
            IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators,
            IReelSoundModel sounds)
        {
            // Per anticipation group: enters counts stopped reels belonging to the group, matches
            // counts those showing its icon, and stopped marks groups that are finished.
            var enters = new int[config.AnticipationIcons.Length];
            var matches = new int[config.AnticipationIcons.Length];
            var stopped = new bool[config.AnticipationIcons.Length];
            var actions = new List<AbstractIntervalAction>();
            var velocity = new Vector2D(0, (float)config.AnticipatedSpinSpeed);

            // Restarting rather than only playing the stop sound makes each direction change
            // replay it from the start even while it is still playing.
            Action<int> playstop = reel =>
            {
                var soundPlayerWrapper = sounds.GetStopReelSound();
                if (soundPlayerWrapper != null)
                {
                    soundPlayerWrapper.Stop();

                    soundPlayerWrapper.Play();
                }
            };

            actions.Add(new FuncIntervalAction(() => { engine.ReelDirectionChange += playstop; }, true));


            for (var i = 0; i < viewReels.Count; i++)
            {
                var closureReel = i;
                // insertAt points at this reel's delay action so a live group can later replace it
                // with the longer anticipation delay.
                var insertAt = actions.Count;

                actions.Add(ActionPlans.Delay((float)spinConfig.SpinStopDelay));

                actions.Add(MermaidFantasyUtils.GetReelWildsDelay(closureReel));

                actions.Add(new FuncIntervalAction(() => { engine.Stop(closureReel, viewReels[closureReel]); }, true));
                // insertPoint is just after the stop command, so an inserted acceleration sequence
                // runs before any waits or activators added afterwards for this reel.
                var insertPoint = actions.Count;
                for (var j = 0; j < config.AnticipationIcons.Length; j++)
                {
                    if (stopped[j] || Array.IndexOf(config.AnticipationReels[j], i) == -1)
                    {
                        continue;
                    }

                    enters[j]++;
                    var closureAnticipator = j;

                    // Once a group already has MinIconsForWin[0] - 1 matches from earlier reels,
                    // this reel gets ContinueDurationAnticipating instead of the normal stop
                    // delay.
                    if (matches[closureAnticipator] >= config.MinIconsForWin[0] - 1)
                    {
                        actions[insertAt] = ActionPlans.Delay((float)config.ContinueDurationAnticipating);
                    }

                    if (viewReels[i].Contains(config.AnticipationIcons[j]))
                    {
                        matches[closureAnticipator]++;

                        // Reaching exactly one match short of the minimum triggers the speed-up,
                        // for example with a minimum of 3 and group reels 0, 2 and 4, an icon on
                        // reels 0 and 2 speeds up reels 3 and 4 after reel 2 stops.
                        if (matches[closureAnticipator] == config.MinIconsForWin[0] - 1)
                        {
                            var seq = new List<AbstractIntervalAction>();
                            seq.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            seq.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                            seq.Add(new FuncIntervalAction(() =>
                            {
                                // Every reel after the current one gets the anticipated spin
                                // speed, whether or not it belongs to the group.
                                for (var r = closureReel + 1; r < engine.ReelConfig.ReelCount; r++)
                                {
                                    engine.ChangeVelocity(r, velocity, (float)config.AcceleratedDuration);
                                }
                            }, true));
                            actions.Insert(insertPoint, new SequenceInterval(seq));
                        }
                        else
                        {
                            actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                        }

                        var anticipatorIndex = j;
                        actions.Add(new FuncIntervalAction(() =>
                        {
                            // The activator is chosen by the group index, so anticipatorActivators
                            // needs at least as many entries as there are anticipation icons.
                            anticipatorActivators[anticipatorIndex].Start(closureReel, closureAnticipator,
                                -1, config.AnticipationIcons[closureAnticipator]);
                            var soundPlayerWrapper = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                            if (soundPlayerWrapper != null)
                            {
                                soundPlayerWrapper.Play();
                            }

                        }, true));
                    }
                    else if (config.AnticipationReels[j].Length - enters[j] + matches[closureAnticipator] <
                             config.MinIconsForWin[0])
                    {
                        // With no matches the group never started any effect, so it is only marked
                        // stopped without adding actions.
                        if (matches[closureAnticipator] != 0)
                        {
                            actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));

                            actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

                            var anticipatorIndex = j;
                            var isLose = matches[j] < config.MinIconsForWin[0];

                            actions.Add(new FuncIntervalAction(() =>
                            {
                                // The activator is stopped and the sound is silenced on every reel
                                // of the group, not only on reels that matched.
                                for (var reel = 0;
                                    reel < config.AnticipationReels[closureAnticipator].Length;
                                    reel++)
                                {
                                    if (isLose)
                                    {
                                        anticipatorActivators[anticipatorIndex]
                                            .Stop(config.AnticipationReels[closureAnticipator][reel],
                                                closureAnticipator, -1,
                                                closureAnticipator);
                                    }

                                    var soundPlayerWrapper =
                                        sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][reel], closureAnticipator);
                                    {
                                        if (soundPlayerWrapper != null)
                                        {
                                            soundPlayerWrapper.Stop();
                                        }
                                    }
                                }
                            }, true));
                        }

                        // A stopped group is skipped for every later reel, so its counters stop
                        // changing.
                        stopped[j] = true;
                    }
                }
            }

            // After all reels have stopped, every anticipator sound of every group is silenced,
            // covering groups that stayed live to the end.
            actions.Add(ActionPlans.Spin.WaitForSlotStop(engine));
            actions.Add(new FuncIntervalAction(() =>
            {
                for (var j = 0; j < config.AnticipationIcons.Length; j++)
                {
                    for (var reel = 0; reel < config.AnticipationReels[j].Length; reel++)
                    {
                        var soundPlayerWrapper = sounds.GetAnticipatorSound(config.AnticipationReels[j][reel], j);
                        if (soundPlayerWrapper != null)
                        {
                            soundPlayerWrapper.Stop();
                        }
                    }
                }
            }, true));

            actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            actions.Add(new FuncIntervalAction(() => { engine.ReelDirectionChange -= playstop; }, true));
            return new SequenceInterval(actions);
        }

    }
}
