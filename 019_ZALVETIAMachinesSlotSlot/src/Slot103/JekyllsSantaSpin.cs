/*
 * Builds one sequential action that stops the reels in order while tracking anticipation. The
 * whole plan is laid out in advance from viewReels, so every count is known at build time. For
 * each reel it adds a delay and a stop, then checks each anticipator that covers the reel. A reel
 * that shows one of the anticipator's icons starts its animation and sound. One hit short of the
 * minimum, it speeds up the later reels. When a win becomes impossible, it stops the animations
 * and sounds and drops the anticipator. The reel stop sound is hooked to direction changes only
 * while the plan runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot103
{
	public static class JekyllsSantaSpin
	{
		public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels,
																  IAnticipationConfig config,
																  ISpinConfig spinConfig,
																  IList<IReelAnimationActivator> anticipatorActivators,
																  IReelSoundModel sounds)
		{
			// For each anticipator, these arrays hold how many of its reels have been looked at,
			// how many of those showed its icon, and whether it has been given up.
			var anticipatorsCount = config.AnticipationIcons.Length;
			var anticipators = new int[anticipatorsCount];
			var anticipatorsIconCount = new int[anticipatorsCount];
			var anticipatorFixed = new bool[anticipatorsCount];

			var intervals = new List<AbstractIntervalAction>();
			var velocity = new Vector2D(0, (float) config.AnticipatedSpinSpeed);
			// The stop sound is restarted on each direction change, so fast stops don't overlap.
			Action<int> playstop = o =>
			{
				var sound = sounds.GetStopReelSound();
				if (sound != null)
				{
					sound.Stop();
					sound.Play();
				}
			};
			// This is subscribed as the first step and removed as the last, so the hook lasts only
			// as long as this plan.
			intervals.Add(new FuncIntervalAction(() => { engine.ReelDirectionChange += playstop; }, true));
			for (var reel = 0; reel < viewReels.Count; reel++)
			{
				var closureReel = reel;
				// The position of this reel's delay is kept so it can be swapped for a longer one.
				var fixDelayIndex = intervals.Count;
				intervals.Add(ActionPlans.Delay((float) spinConfig.SpinStopDelay));

				intervals.Add(
					new FuncIntervalAction(() => { engine.Stop(closureReel, viewReels[closureReel]); }, true));
				// A wait inserted here runs right after this reel's stop call and before any step
				// added later. Inserting shifts only the entries after it.
				var waitIndex = intervals.Count;

				for (var anticipatorNum = 0; anticipatorNum < anticipatorsCount; anticipatorNum++)
				{
					// An anticipator is skipped once given up, or when this reel is not in its
					// reel list.
					if (anticipatorFixed[anticipatorNum] || !Array.Exists(config.AnticipationReels[anticipatorNum],
						                                      r => r == closureReel))
						continue;

					anticipators[anticipatorNum]++;
					var closureAnticipator = anticipatorNum;
					// The count here is from earlier reels only. With MinIconsForWin[0] = 3 and
					// hits on reels 0 and 1, reel 2's delay becomes ContinueDurationAnticipating.
					if (anticipatorsIconCount[closureAnticipator] >= config.MinIconsForWin[0] - 1)
						intervals[fixDelayIndex] =
							ActionPlans.Delay((float) config.ContinueDurationAnticipating);

					// Extra icons count as hits only when the config lists extras for this
					// anticipator index.
					var anticipatorIsFound = config.AdditionalAnticipationIcons != null &&
					                         config.AdditionalAnticipationIcons.Length > anticipatorNum &&
					                         viewReels[closureReel].Any(x =>
						                         config.AdditionalAnticipationIcons[anticipatorNum].Contains(x));
					if (viewReels[closureReel].Contains(config.AnticipationIcons[anticipatorNum]) ||
					    anticipatorIsFound)
					{
						anticipatorsIconCount[closureAnticipator]++;
						// Acceleration is inserted only on the hit that brings the count to
						// exactly MinIconsForWin[0] - 1. With a minimum of 3 that is the second
						// hit: after that reel stops, the acceleration sound plays and every later
						// reel changes speed.
						if (anticipatorsIconCount[closureAnticipator] ==
						    config.MinIconsForWin[0] - 1)
							intervals.Insert(waitIndex,
								new SequenceInterval(new List<AbstractIntervalAction>()
								{
									Spin.WaitForStopReel(engine, closureReel),
									Sounds.Play(sounds.GetReelAccelerationSound()),
									new FuncIntervalAction(() =>
									{
										// The later reels run up to the engine's ReelCount, and
										// each is set to AnticipatedSpinSpeed for
										// AcceleratedDuration.
										for (var reelAccel = closureReel + 1;
											reelAccel < engine.ReelConfig.ReelCount;
											reelAccel++)
										{
											engine.ChangeVelocity(reelAccel, velocity,
												(float) config.AcceleratedDuration);
										}
									}, true)
								}));
						else
							intervals.Add(Spin.WaitForStopReel(engine, closureReel));

						var closureAnticipatorNum = anticipatorNum;
						intervals.Add(new FuncIntervalAction(() =>
						{
							// Each reel that shows a hit starts its anticipator animation. Its
							// sound, from the per-reel table or the fallback, plays if one exists.
							anticipatorActivators[closureAnticipatorNum].Start(closureReel, closureAnticipator,
								config.AnticipationIcons[closureAnticipator],
								config.AnticipationIcons[closureAnticipator]);
                            var snd = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                            if (snd != null) snd.Play();
						}, true));
					}
					else
					{
						// The best total still possible is the anticipator's reel count, minus the
						// reels looked at, plus the hits. With 5 reels, 4 looked at and 1 hit,
						// that is 2, which is below a minimum of 3, so the anticipator is given
						// up.
						if (config.AnticipationReels[anticipatorNum].Length - anticipators[anticipatorNum] +
						    anticipatorsIconCount[closureAnticipator] < config.MinIconsForWin[0])
						{
							// Cleanup is added only if a hit has already started animations.
							// Either way the anticipator is marked as given up.
							if (anticipatorsIconCount[closureAnticipator] != 0)
							{
								intervals.Add(Spin.WaitForStopReel(engine, closureReel));
								intervals.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));

								var closureAnticipatorNum = anticipatorNum;
								// isLose is worked out when the plan is built, not when the step
								// runs.
								var isLose = anticipatorsIconCount[anticipatorNum] < config.MinIconsForWin[0];
								intervals.Add(new FuncIntervalAction(() =>
								{
									// Every reel in the anticipator's list gets a stop call and
									// has its anticipator sound stopped, whether or not that reel
									// showed a hit.
									for (var i = 0; i < config.AnticipationReels[closureAnticipator].Length; i++)
									{
										if (isLose)
										{
											anticipatorActivators[closureAnticipatorNum].Stop(
												config.AnticipationReels[closureAnticipator][i],
												closureAnticipator,
												config.AnticipationIcons[closureAnticipator],
												closureAnticipator);
										}
                                        var snd = sounds.GetAnticipatorSound(
	                                        config.AnticipationReels[closureAnticipator][i], closureAnticipator);
                                        if (snd != null) snd.Stop();
									}
								}, true));
							}

							// Once given up, the anticipator is ignored for every remaining reel.
							anticipatorFixed[anticipatorNum] = true;
						}
					}
				}
			}

			// After the last reel's steps, the plan waits for the whole slot to stop, then stops
			// the acceleration sound and removes the stop sound hook.
			intervals.Add(Spin.WaitForSlotStop(engine));
			intervals.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));
			intervals.Add(new FuncIntervalAction(() => { engine.ReelDirectionChange -= playstop; }, true));
			return new SequenceInterval(intervals);
		}
	}
}
