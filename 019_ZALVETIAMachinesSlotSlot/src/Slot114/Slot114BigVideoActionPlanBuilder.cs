/*
 * Builds the anticipated spin stop plan for the Slot114 big-video machine and takes every other
 * plan from the big-video base builder. AnticipationSpinStop walks the view reels in order, adding
 * a delay and a stop for each reel. At build time it updates per-anticipator hit and counted-reel
 * arrays to decide where acceleration, highlight and cancel actions go. StartAnticipationProcess,
 * GetStopAndAccelerateAction and StartIconActivator produce the hit path, and
 * StopAnticipatorsSounds and StopCompositeActivator run once after the slot stops. Each
 * anticipator uses its own MinIconsForWin entry as its threshold.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot94;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot114
{
	internal class Slot114BigVideoActionPlanBuilder : BigVideoActionPlanBuilder
	{


		public Slot114BigVideoActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
			string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
			IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
			GameStateMachine<SpinResponse> gameStateMachine, IIconModel iconModel, IReelAnimationActivator bigVideoActivator, BaseStackDetector stackDetector)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons,
				wildEnumerator, gameStateMachine, iconModel, bigVideoActivator, stackDetector)
		{
		}


		/// <summary>
		/// The anticipation sequence is followed by a fade-out of the start-spin sound.
		/// </summary>
		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds) {
			var actions = new List<AbstractIntervalAction>();
			actions.Add(AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds));
			actions.Add(ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
			return new SequenceInterval(actions);
		}
		
		/// <summary>
		/// Every reel waits spinConfig.SpinStopDelay before stopping, unless one of its
		/// anticipators already has one icon fewer than its minimum. The reel-direction handler
		/// added by the first action is removed by the last.
		/// </summary>
		public AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds) {
			AnticipateIconActivator iconActivator = null;
			// Per anticipator: hits so far, reels counted so far, and whether the win is already
			// out of reach.
			var successAttempts = new int[config.AnticipationIcons.Length];
			var failAttempts = new int[config.AnticipationIcons.Length];
			var hasSolution = new bool[config.AnticipationIcons.Length];
			var actions = new List<AbstractIntervalAction>();
			Vector2D velocity = new Vector2D(0, config.AnticipatedSpinSpeed);
			// Restarts the stop-reel sound from its beginning on every ReelDirectionChange event.
			System.Action<int> playstop = reel => {
				var stopReelSound = sounds.GetStopReelSound(); 
                if (stopReelSound != null )
                {
                    stopReelSound.Stop();
                    stopReelSound.Play();
                }
            };
			actions.Add(new FuncIntervalAction(() => engine.ReelDirectionChange += playstop));
			for (int i = 0; i < viewReels.Count; i++) {
				//Остановка каждого барабана через intervalTime
				int closureReel = i;
				// Saved so this reel's delay can be replaced with ContinueDurationAnticipating.
				int anticipatorFailIndex = actions.Count;
				actions.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
				actions.Add(new FuncIntervalAction(() => engine.Stop(closureReel, viewReels[closureReel])));
				// Passed to StartAnticipationProcess as the insertion point right after this
				// reel's Stop action.
				int anticipatorLoseAttemptIndex = actions.Count;
				
				for (int j = 0; j < config.AnticipationIcons.Length; j++) {
					if (!hasSolution[j] && System.Array.IndexOf(config.AnticipationReels[j], i) != -1) {
						failAttempts[j]++;
						int closureAnticipator = j;
						// With a MinIconsForWin of 3 for this anticipator, two earlier hits make
						// this counted reel wait ContinueDurationAnticipating.
						if (successAttempts[closureAnticipator] >= config.MinIconsForWin[closureAnticipator] - 1) {
							actions[anticipatorFailIndex] = ActionPlans.Delay((float) config.ContinueDurationAnticipating);
						}
						if (viewReels[i].Contains(config.AnticipationIcons[j])) {
							StartAnticipationProcess(actions, successAttempts, closureAnticipator, closureReel, sounds, config, velocity, iconActivator, viewReels,
								anticipatorActivators, anticipatorLoseAttemptIndex, j);
						}
						else if (config.AnticipationReels[j].Length - failAttempts[j] + successAttempts[closureAnticipator] < config.MinIconsForWin[closureAnticipator]) {
							// The anticipator is decided as lost when listed reels - counted reels
							// + hits falls below its minimum: 4 listed, 3 counted and 0 hits give
							// 1, below 3. Cancellation is added only after at least one hit,
							// because each hit starts the activator and sound on its reel.
							if (successAttempts[closureAnticipator] != 0) {
								actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
								actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
								var anticipatorNum = j;
								bool isLose = successAttempts[j] < config.MinIconsForWin[closureAnticipator];
								actions.Add(new FuncIntervalAction(delegate {
									for (int k = 0; k < config.AnticipationReels[closureAnticipator].Length; k++) {
										if (isLose) {
											anticipatorActivators[anticipatorNum].Stop(config.AnticipationReels[closureAnticipator][k],
												closureAnticipator, config.AnticipationIcons[closureAnticipator], closureAnticipator);
										}
										var anticipatorSound = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][k], closureAnticipator); 
										if (anticipatorSound != null )
										{ 
											anticipatorSound.Stop();
										} 
									}
								}));
							}
							// Set with or without hits, so later reels skip this anticipator.
							hasSolution[j] = true;
						}

					}
				}

			}
			actions.Add(ActionPlans.Spin.WaitForSlotStop(engine));
			actions.Add(new FuncIntervalAction(
				delegate { 
					// Runs after the whole slot stops. It silences all anticipator sounds and
					// stops the non-icon composite activators left running by anticipations that
					// reached a win.
					StopAnticipatorsSounds(config, sounds);
					StopCompositeActivator(config, anticipatorActivators);
				}));
			#region EndAnticipationSound
			actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
			#endregion
			actions.Add(new FuncIntervalAction(() => engine.ReelDirectionChange -= playstop));
			return new SequenceInterval(actions);
		}


		/// <summary>
		/// Handles a reel that shows the anticipator's icon. stopActionPos is the index right after
		/// the reel's Stop action, and anticipatorNum selects which entry of anticipatorActivators
		/// is started.
		/// </summary>
		private void StartAnticipationProcess(List<AbstractIntervalAction> actions, int[] successAttempts, int closureAnticipator,
			int closureReel, IReelSoundModel sounds, IAnticipationConfig config, Vector2D velocity, AnticipateIconActivator iconActivator, List<List<int>> viewReels,
			IList<IReelAnimationActivator> anticipatorActivators, int stopActionPos, int anticipatorNum) {

			successAttempts[closureAnticipator]++;
			// Only the hit that brings the count to exactly one below the minimum inserts the
			// wait, acceleration sound and speed change. Other hits just wait for the reel to
			// stop.
			if (successAttempts[closureAnticipator] == config.MinIconsForWin[closureAnticipator] - 1) {
				actions.Insert(stopActionPos, new SequenceInterval(GetStopAndAccelerateAction(closureReel, sounds, velocity, config)));
			}
			else {
				actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
			}
			// The activator is started on this reel for every hit, before the icon highlight.
			actions.Add(new FuncIntervalAction(delegate {
				anticipatorActivators[anticipatorNum].Start(closureReel, closureAnticipator, config.AnticipationIcons[closureAnticipator],
					config.AnticipationIcons[closureAnticipator]);
			}));
			#region StartAnticipateSound
			actions.Add(new FuncIntervalAction(
				delegate {
					// The builder's own anticipatorActivator list is passed here, and
					// StartIconActivator replaces the iconActivator argument with a fresh lookup.
					StartIconActivator(closureReel, sounds, config, closureAnticipator, anticipatorActivator, iconActivator, viewReels);
				}));
			#endregion
		}

		/// <summary>
		/// Looks up the icon activator by using the anticipation icon value as the index into
		/// anticipatorActivators. It then highlights that icon's first row on the reel and plays
		/// the reel's anticipator sound; a missing icon activator skips only the highlight.
		/// </summary>
		private void StartIconActivator(int closureReel, IReelSoundModel sounds, IAnticipationConfig config, int closureAnticipator, 
			IList<IReelAnimationActivator> anticipatorActivators, AnticipateIconActivator iconActivator,  List<List<int>> viewReels) {
			var iconIndex = config.AnticipationIcons[closureAnticipator];
			iconActivator = GetIconActivator(anticipatorActivators, iconIndex);
			if (iconActivator != null) {
				// The reel reached this path because it contains the icon, so IndexOf gives the
				// first matching row.
				int sourcePos = viewReels[closureReel].IndexOf(iconIndex);
				iconActivator.Start(closureReel, sourcePos, iconIndex, iconIndex);
			}
			var anticipatorSound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
			if ( anticipatorSound != null )
			{
				anticipatorSound.Play();
			}
		}

		/// <summary>
		/// Waits for this reel to stop and starts the acceleration sound. It then sets every later
		/// reel, from closureReel + 1 to ReelCount - 1, to AnticipatedSpinSpeed over
		/// AcceleratedDuration.
		/// </summary>
		private List<AbstractIntervalAction> GetStopAndAccelerateAction(int closureReel, IReelSoundModel sounds, Vector2D velocity, IAnticipationConfig config) {
			return new List<AbstractIntervalAction>{
				ActionPlans.Spin.WaitForStopReel(engine, closureReel),
				ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()),
				new FuncIntervalAction(
					delegate {
						for (int i = closureReel + 1; i < engine.ReelConfig.ReelCount; i++) {
							engine.ChangeVelocity(i, velocity, (float) config.AcceleratedDuration);
						}
					})
			};
		}

		/// <summary>
		/// Stops the anticipator sound on every reel of every anticipator, whether or not it was
		/// played.
		/// </summary>
		private void StopAnticipatorsSounds(IAnticipationConfig config, IReelSoundModel sounds) {
			for (int i = 0; i < config.AnticipationIcons.Length; i++) {
				for (int j = 0; j < config.AnticipationReels[i].Length; j++) {
					var anticipatorSound = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i); 
					if (anticipatorSound != null )
					{
						anticipatorSound.Stop();
					} 
				}
			}
		}

		/// <summary>
		/// Every anticipator's reels and icon are used, with -1 as the last argument; icon
		/// activators are skipped.
		/// </summary>
		private void StopCompositeActivator(IAnticipationConfig config, IList<IReelAnimationActivator> anticipatorActivators) {
			// Only composite entries are examined; other activators in the list are ignored.
			foreach (var activator in anticipatorActivators) {
				var compositeActivator = activator as CompositeReelAnimationActivator;
				if (compositeActivator != null) {
					foreach (var reelActivator in compositeActivator.WrapedActivators) {
						var iconActivator = reelActivator as AnticipateIconActivator;
						if (iconActivator == null) {
							for (int i = 0; i < config.AnticipationIcons.Length; i++) {
								for (int j = 0; j < config.AnticipationReels[i].Length; j++) {
									reelActivator.Stop(config.AnticipationReels[i][j], i, config.AnticipationIcons[i], -1);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first AnticipateIconActivator wrapped in the composite at that index, or
		/// null if it wraps none. The entry must be a CompositeReelAnimationActivator, because its
		/// wrapped list is enumerated directly.
		/// </summary>
		private AnticipateIconActivator GetIconActivator(IList<IReelAnimationActivator> anticipatorActivators, int animatoinNumber) {
			var compositeActivator = anticipatorActivators[animatoinNumber] as CompositeReelAnimationActivator;
			AnticipateIconActivator iconActivator = null;
			foreach (var activator in compositeActivator.WrapedActivators) {
				var anticipateIconActivator = activator as AnticipateIconActivator;
				if (anticipateIconActivator != null) {
					iconActivator = anticipateIconActivator;
					break;
				}
			}
			return iconActivator;
		}

	}
}
