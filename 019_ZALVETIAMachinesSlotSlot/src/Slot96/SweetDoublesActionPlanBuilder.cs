/*
 * Builds the timed action sequences for starting a spin, for stopping it with anticipation, and
 * for playing scatter line wins with their sounds. When a spin stops, FindTheSameReels picks the
 * first run of adjacent reels whose final symbols match. AnticipationSpinStop then highlights that
 * run through the borders object, makes the icon enumerator repeat symbols across it, and stops
 * those reels together. The whole plan is built from final reels that are already known, so all
 * symbol counting happens at build time. The returned SequenceInterval only replays the resulting
 * delays, stops and sound cues in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
	internal class SweetDoublesActionPlanBuilder : NWaysActionPlanBuilder
	{
		/// <summary>
		/// Icon index skipped, like wild icons, when StartLineSound picks which icon's sound to
		/// play.
		/// </summary>
		private const int SlowdownIconIndex = 2;

		private readonly SweetDoublesSpecificAnticipatorBorders _borders;
	    private readonly SweetDoublesIconEnumerator _enumerator;
		public SweetDoublesActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, SweetDoublesSpecificAnticipatorBorders borders) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, new List<int> { 0 })
        {
            _borders = borders;
	        // Cast with as, so this is null if the engine's icon enumerator is another type, and
	        // AnticipationSpinStop fails on first use; the engine must be set up with a
	        // SweetDoublesIconEnumerator.
	        _enumerator = engine.IconEnumerator as SweetDoublesIconEnumerator;
        }

		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			// Runs the whole anticipated stop, then fades out the looping start-spin sound begun
			// by BuildStartSpinPlan.
			return new SequenceInterval(new List<AbstractIntervalAction>
			{
				AnticipationSpinStop(viewReels, config, spinConfig, anticipatorActivator, sounds),
				ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
			});
		}

		public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
		{
			// Wild animations, anticipator animations and win lines from the previous spin are
			// cleared before the looping sound and reel acceleration start.
			return new SequenceInterval(BuildStopWildPlan(), BuildStopAnticipatorAnimations(anticipatorConfig),
			    ActionPlans.Line.ClearLines(lineRenderer), ActionPlans.Sounds.PlayLooping(sounds.GetStartSpinSound()), ActionPlans.Spin.SpinStart(engine, 0, new Vector2D(0, (float)config.SpinSpeed), config.AccelerationDuration));
		}

		private AbstractIntervalAction AnticipationSpinStop(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
		{
			// Sized per anticipation icon group, but only group 0 is used: antIconsFound counts
			// reels checked so far, and requiredFoundCount counts those showing the anticipation
			// icon.
			var antIconsFound = new int[config.AnticipationIcons.Length];
			var requiredFoundCount = new int[config.AnticipationIcons.Length];
			// Set once a win with the anticipation icon can no longer be reached; later ordinary
			// reels then skip all anticipation bookkeeping.
			var noAntPossible = false;
			var actions = new List<AbstractIntervalAction>();
			var velocity = new Vector2D(0, (float)config.AnticipatedSpinSpeed);

			// Restarts the stop-reel sound on every reel direction change; a missing sound is
			// skipped.
			void AnticipatorSoundWrapper(int reel)
			{
				var stopReelSound = sounds.GetStopReelSound();
				if (stopReelSound == null)
				{
					return;
				}
				stopReelSound.Stop();
				stopReelSound.Play();
			}
			
			var antReels = FindTheSameReels(viewReels);

		    // These steps run now, while the plan is built, not when it plays: the run is
		    // highlighted, its symbols are repeated and its reels reach anticipated speed before
		    // any queued action runs.
		    _borders.Start(antReels);
	        _enumerator.SetSpecificReels(antReels);

			for (var i = 0; i < antReels.Count; i++)
			{
				engine.ChangeVelocity(antReels[i], velocity, (float)config.AcceleratedDuration);
			}

			// Subscribed by the first action and removed by the last, so the direction-change
			// sound lasts exactly as long as the plan.
			actions.Add(new FuncIntervalAction(() => engine.ReelDirectionChange += AnticipatorSoundWrapper, true));


			var accelerationSoundStarted = false;
			for (var i = 0; i < viewReels.Count; i++)
			{
				var closureReel = i;
				// Index of this reel's first action; an anticipating ordinary reel later swaps it
				// for a longer delay.
				var actionsCounter = actions.Count;
				// Only the lowest reel of the run matches, because the list is cleared right after
				// that reel is handled.
				if (antReels.Contains(i))
				{
					// Copied because antReels is cleared below while the deferred stop still needs
					// the reels.
					var antReels1 = new List<int>(antReels);
					actions.Add(ActionPlans.Delay((float)config.ContinueDurationAnticipating));
					actions.Add(new FuncIntervalAction(() =>
					{
						_enumerator.ResetSpecificReels();
						foreach (var reel in antReels1)
						{
							// Every reel of the run gets the first reel's view, which holds
							// because FindTheSameReels only groups identical views.
							engine.Stop(reel, viewReels[closureReel]);
						}
					}, true));
					actions.Add(ActionPlans.Delay((float)spinConfig.SpinStopDelay));
					for (var j = 0; j < antReels.Count; j++)
					{
						// Every reel of the run counts as checked, whether or not it is listed in
						// AnticipationReels.
						antIconsFound[0]++;
						var antReel = antReels[j];
						if (viewReels[antReel].Contains(config.AnticipationIcons[0]))
						{
							requiredFoundCount[0]++;
							ReelAnticipatorStart(config, anticipatorActivators, sounds, actions, antReel);
						}
					}
					actions.Add(new FuncIntervalAction(()=>_borders.Stop(), false));
					antReels.Clear();
					// Skips the rest of the run, which is already stopped; for run 1, 2, 3, i
					// becomes 3 here and the loop moves on to reel 4.
					i += antReels1.Count - 1;

					// Unchecked anticipation reels plus icons found is the best count still
					// reachable; with 5 anticipation reels, 3 checked, 0 found and a minimum of 3,
					// 5 - 3 + 0 = 2 is below 3, so no win is possible.
					if (config.AnticipationReels[0].Length - antIconsFound[0] + requiredFoundCount[0] < config.MinIconsForWin[0])
					{
						// Anticipator animations are stopped only when the count is short of the
						// minimum; their sounds are stopped either way.
						var isLose = requiredFoundCount[0] < config.MinIconsForWin[0];
						if (isLose)
						{
							noAntPossible = true;
						}
						actions.Add(new FuncIntervalAction(() =>
						{
							for (var j = 0; j < config.AnticipationReels[0].Length; j++)
							{
								if (isLose)
								{
									anticipatorActivators[0].Stop(config.AnticipationReels[0][j], -1, config.AnticipationIcons[0], -1);
								}
								StopAnticipatorSound(sounds, config.AnticipationReels[0][j], config.AnticipationIcons[0]);
							}
						}, true));
					}

					// Starts the acceleration sound once, if a reel is still left and one more
					// icon would complete the win.
					if (i + 1 < viewReels.Count && requiredFoundCount[0] >= config.MinIconsForWin[0] - 1 && !accelerationSoundStarted)
					{
						accelerationSoundStarted = true;
						actions.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
					}
				}
				else
				{
					actions.Add(ActionPlans.Delay((float)spinConfig.SpinStopDelay));

					actions.Add(new FuncIntervalAction(() =>
					{
						engine.Stop(closureReel, viewReels[closureReel]);
					}, true));
					// While anticipating, the acceleration sound restarts after each ordinary reel
					// stop except on the last reel.
					if (accelerationSoundStarted && i + 1 < viewReels.Count)
					{
						var wrapper = sounds.GetReelAccelerationSound();
						actions.Add(ActionPlans.Sounds.Stop(wrapper));
						actions.Add(ActionPlans.Sounds.Play(wrapper));
					}
					// Position just after this reel's stop actions, where the acceleration
					// sequence below goes.
					var stopActionsCounter = actions.Count;
					if (!noAntPossible && Array.IndexOf(config.AnticipationReels[0], i) != -1)
					{
						antIconsFound[0]++;
						// One icon short of the minimum, so this reel's first SpinStopDelay delay
						// becomes the longer anticipation delay and the reel stops later.
						if (requiredFoundCount[0] >= config.MinIconsForWin[0] - 1)
						{
							actions[actionsCounter] = ActionPlans.Delay((float)config.ContinueDurationAnticipating);
						}

						var currentViewReel = viewReels[i];
						if (currentViewReel.Contains(config.AnticipationIcons[0]))
						{
							requiredFoundCount[0]++;
							// True only on the reel where the count first reaches the minimum
							// minus one, such as the second icon when three are needed; after that
							// reel stops, every later reel speeds up.
							if (requiredFoundCount[0] == config.MinIconsForWin[0] - 1)
							{
								var wildAnticipatorActions = new List<AbstractIntervalAction>();
								wildAnticipatorActions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
								if (!accelerationSoundStarted)
								{
									wildAnticipatorActions.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
									accelerationSoundStarted = true;
								}
								wildAnticipatorActions.Add(new FuncIntervalAction(() =>
								{
									for (var j = closureReel + 1; j < engine.ReelConfig.ReelCount; j++)
									{
										engine.ChangeVelocity(j, velocity, (float)config.AcceleratedDuration);
									}
								}, true));
								actions.Insert(stopActionsCounter, new SequenceInterval(wildAnticipatorActions));
							}
							else
							{
								actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
							}
							ReelAnticipatorStart(config, anticipatorActivators, sounds, actions, closureReel);
						}
						else
						{
							// Same reachability test as for the run; once it fails, anticipation
							// ends for the rest of the spin.
							if (config.AnticipationReels[0].Length - antIconsFound[0] + requiredFoundCount[0] < config.MinIconsForWin[0])
							{
								// With nothing found no anticipator is running, so only the flag
								// is set.
								if (requiredFoundCount[0] != 0)
								{
									actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));

									var isLose = requiredFoundCount[0] < config.MinIconsForWin[0];
									actions.Add(new FuncIntervalAction(() =>
									{
										for (var j = 0; j < config.AnticipationReels[0].Length; j++)
										{
											if (isLose)
											{
												anticipatorActivators[0].Stop(config.AnticipationReels[0][j], 0, config.AnticipationIcons[0], 0);
											}
											StopAnticipatorSound(sounds, config.AnticipationReels[0][j], config.AnticipationIcons[0]);
										}
									}, true));
								}
								noAntPossible = true;
							}
						}
					}
				}
			}
			// After the whole slot stops, anticipator sounds on every listed reel of every group
			// and the acceleration sound stop, then the handler is removed.
			actions.Add(ActionPlans.Spin.WaitForSlotStop(engine));
			actions.Add(new FuncIntervalAction(() =>
			{
				for (var i = 0; i < config.AnticipationIcons.Length; i++)
				{
					for (var j = 0; j < config.AnticipationReels[i].Length; j++)
					{
						StopAnticipatorSound(sounds, config.AnticipationReels[i][j], config.AnticipationIcons[0]);
					}
				}
			}, true));
			actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
			actions.Add(new FuncIntervalAction(() => engine.ReelDirectionChange -= AnticipatorSoundWrapper, true));
			return new SequenceInterval(actions);
		}

		public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
		{
			// The free-spins line animation plays before the base scatter animation.
			return new SequenceInterval(BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds),
				base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
		}

		protected override List<AbstractIntervalAction> MakeScatterSequenceActions(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data)
		{
			// Order: stop the spin sound, start the wilds together, run line animations alongside
			// their sounds, then stop the wilds.
			var sequenceActions = new List<AbstractIntervalAction>();
			sequenceActions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
			sequenceActions.Add(new ParallelInterval(startWilds));
			sequenceActions.Add(new ParallelInterval(
				ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
				StartLineSound(engine, data, animationName, config.BlinkDuration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
            sequenceActions.Add(new ParallelInterval(stopWilds));
			return sequenceActions;
		}

		public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData animationData, string animation, float blinkDuration, int blinkIterations,
			IReelSoundModel sounds, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
		{
			var actions = new List<AbstractIntervalAction>();

			// Entry 0 must exist; if it has lines, the sound plan first waits one blink cycle, or
			// the first wild icon's cycle animation when a wild activator is given and the entry
			// has wilds.
			if (animationData[0].LinesBatch.Count != 0)
			{
				// The blink action is built only to read its duration and is never added to the
				// plan.
				float wildLineDuration = ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).DurationInMilliseconds;
				if (wildActivator != null && animationData[0].Wilds.Count > 0)
				{
					var wildIndex = animationData[0].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
					if (wildIndex != null)
					{
						wildLineDuration = wildActivator.AnimationDuration(wildIndex.Reel, wildIndex.Line, wildIndex.DrawableIndex, WildActivator.CycleAnimation);
					}
				}
				actions.Add(ActionPlans.Delay(wildLineDuration));
			}

			// Each later entry plays one icon sound for the length of its longest icon animation,
			// then stops it.
			for (var i = 1; i < animationData.Count; i++)
			{
				var animDuration = 0f;
				var spriteIndex = -1;
				foreach (var iconIndex in animationData[i].IconsBatch)
				{
					if (iconIndex.IsAnimated)
					{
						var iconNode = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel) as ControlNode;
						AbstractAction bonusAnimationAction;
						if (iconNode != null && iconNode.Actions.TryGetValue(animation, out bonusAnimationAction))
						{
							var duration = ((AbstractIntervalAction)bonusAnimationAction).DurationInMilliseconds;
							if (duration > animDuration)
							{
								animDuration = duration;
							}
						}
						if (animationData[i].Wilds.Count > 0 && wildActivator != null)
						{
							int controlNodeIndex = -1;
							// The last wild in the batch wins, and its index is mapped through the
							// wild enumerator.
							foreach (var wildIconIndex in animationData[i].IconsBatch.Where(icon => wildIcons.Any(wild => wild.IconIndex == icon.DrawableIndex)))
							{
								controlNodeIndex = wildIconIndex.DrawableIndex;
							}
							if (controlNodeIndex != -1)
							{
								var snapIndex = wildEnumerator.GetIconIndex(controlNodeIndex, iconIndex.Reel, viewReels);
								// Replaces the longest icon animation so far, so an entry with
								// wilds lasts as long as the wild cycle animation.
								animDuration = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, snapIndex, WildActivator.CycleAnimation);
							}
						}
						// The sound comes from the first animated icon that is neither wild nor
						// SlowdownIconIndex; if there is none, the batch's first icon is used.
						if (spriteIndex == -1 && !(wildIcons.Any(wildIcon => wildIcon.IconIndex == iconIndex.DrawableIndex) || iconIndex.DrawableIndex == SlowdownIconIndex))
						{
							spriteIndex = iconIndex.DrawableIndex;
						}
					}
				}
				if (spriteIndex == -1 && animationData[i].IconsBatch.Count > 0)
				{
					spriteIndex = animationData[i].IconsBatch.First().DrawableIndex;
				}

				var soundWrapper = engine.IconModel.GetIconSound(spriteIndex);
				actions.Add(ActionPlans.Sounds.Play(soundWrapper));
				actions.Add(ActionPlans.Delay(animDuration));
				actions.Add(ActionPlans.Sounds.Stop(soundWrapper));
			}

			return actions.Count > 0 ? new SequenceInterval(actions) : (AbstractIntervalAction)new EmptyIntervalAction(0);
		}

		private static void StopAnticipatorSound(IReelSoundModel sounds, int reelIndex, int iconIndex)
		{
			sounds.GetAnticipatorSound(reelIndex, iconIndex)?.Stop();
		}

		private static void ReelAnticipatorStart(IAnticipationConfig config, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds, List<AbstractIntervalAction> actions, int antReel)
		{
			// Deferred so the anticipator and its sound start only when playback reaches this
			// reel; it always uses activator 0 and the first anticipation icon.
			actions.Add(new FuncIntervalAction(() =>
			{
				var icon = config.AnticipationIcons[0];
				anticipatorActivators[0].Start(antReel, -1, icon, icon);
				sounds.GetAnticipatorSound(antReel, icon)?.Play();
			}, true));
		}

		/// <summary>
		/// Compares each reel with its right neighbour and collects the first run of equal adjacent
		/// reels; views A, B, B, B, C, C give 1, 2, 3, because the scan stops at the first mismatch
		/// after a run. Fewer than two reels, or no equal pair, gives an empty list.
		/// </summary>
		private List<int> FindTheSameReels(List<List<int>> viewReels)
		{
			var result = new List<int>();
			var wasFind = false;
			for (var i = 0; i < viewReels.Count - 1; i++)
			{
				var firstReel = i;
				var secondReel = i + 1;

				var first = viewReels[firstReel];
				var second = viewReels[secondReel];
				bool sameReels = true;
				// Rows are compared over the left reel's length, so neighbouring reels are
				// expected to have the same row count.
				for (var j = 0; j < viewReels[i].Count; j++)
				{
					if (first[j] != second[j])
					{
						sameReels = false;
						break;
					}
				}

				if (sameReels)
				{
					wasFind = true;
					if (!result.Contains(firstReel))
					{
						result.Add(firstReel);
					}
					if (!result.Contains(secondReel))
					{
						result.Add(secondReel);
					}
				}
				else if (wasFind)
				{
					break;
				}
			}
			return result;
		}
	}
}
