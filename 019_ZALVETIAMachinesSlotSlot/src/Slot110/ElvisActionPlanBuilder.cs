/*
 * Builds the timed action plans for this slot's spins, line wins and scatter win, and weaves a
 * shared music playlist into them. Spin start begins playback, regular and anticipated stops fade
 * it out, and win animations pause it and resume it afterwards. The anticipated stop plan is
 * assembled ahead of time from the final view reels: each reel's delay, stop and any wait,
 * acceleration or anticipator step is appended in order. Closures and per-anticipator counters
 * record, reel by reel, whether a win can still be reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;


namespace ZALVETIA.Machines.Slot.Slot.Slot110
{
	internal class ElvisActionPlanBuilder : BigVideoActionPlanBuilder
	{
		private readonly ElvisPlaylist _playlist;

		private readonly ScatterVideoDto _scatterDto;
		/// <summary>
		/// Entry n is the icon that reel n must show in every visible position to count toward
		/// anticipation.
		/// </summary>
		private readonly int[] _anticipationIcons = new int[] { 8, 9, 10, 11, 12 };

		public ElvisActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
			string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
			IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse> gameStateMachine,
			IIconModel iconModel, IReelAnimationActivator bigVideoActivator, BaseStackDetector stackDetector, ElvisPlaylist playlist, IGraphicsSlotParams slotParams) : base(engine, lineModel,
			lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator,
			gameStateMachine, iconModel, bigVideoActivator, stackDetector)
		{
			// Turns off the base class's icon-sound flag for this builder.
			_isPlayIconSound = false;
			_playlist = playlist;
			_scatterDto = new ScatterVideoDto(slotParams);
		}

		/// <summary>
		/// The steps run in sequence: anticipator animations are stopped and win lines cleared
		/// before the playlist starts and the reels accelerate.
		/// </summary>
		public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
		{

			return
				new SequenceInterval(new AbstractIntervalAction[]
				{
					BuildStopAnticipatorAnimations(anticipatorConfig),
					ActionPlans.Line.ClearLines(lineRenderer),
					_playlist.GetPlayAction(),
					ActionPlans.Spin.SpinStart(engine, config.SpinStartDelay, new Vector2D(0f, config.SpinSpeed), config.AccelerationDuration)
				});
		}

		/// <summary>
		/// The playlist fade runs only after the regular stop action has finished.
		/// </summary>
		public override AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
		{
			return new SequenceInterval(
				ActionPlans.Spin.RegularSpinStop(engine, config.SpinStopDelay, viewReels, sounds),
				_playlist.GetFadeStopAction());
		}

		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			return new SequenceInterval(new List<AbstractIntervalAction>()
				{
					AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
					_playlist.GetFadeStopAction()
				});
		}

		/// <summary>
		/// With no win lines the base plan is returned unchanged, so the music is paused and
		/// resumed only when there are lines to show.
		/// </summary>
		public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
		{
			var lineAnimationActions = base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);

			if (winLines != null && winLines.Count > 0)
			{
				return new SequenceInterval(_playlist.GetPauseAction(),
					lineAnimationActions,
					_playlist.GetPlayAction());
			}

			return lineAnimationActions;
		}

		/// <summary>
		/// The plan pauses the music and plays the full-screen scatter video for its own duration.
		/// It then stops the video and resumes the music.
		/// </summary>
		public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
			List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
		{
			// The delay length is the activator's duration for the video, rounded to an int, so
			// the sequence waits for the video to play out.
			var delay = new EmptyIntervalAction((int)Math.Round(
				_bigVideoActivator.AnimationDuration(_scatterDto.ReelNumber,
				_scatterDto.IconPosition,
				_scatterDto.IconIndex,
				_scatterDto.AnimationNumber
					)));

			// The video starts when the delay begins rather than when the plan is built, so it
			// lines up with the wait.
			delay.Beginning += () =>
			{
				_bigVideoActivator.Start(_scatterDto.ReelNumber,
					_scatterDto.IconPosition,
					_scatterDto.IconIndex,
					_scatterDto.AnimationNumber);
			};

			var callback = new FuncIntervalAction(
				() =>
				{
					_bigVideoActivator.Stop(_scatterDto.ReelNumber,
						_scatterDto.IconPosition,
						_scatterDto.IconIndex,
						_scatterDto.AnimationNumber);
				});
			

			return new SequenceInterval(new AbstractIntervalAction[]
			{
				_playlist.GetPauseAction(),
				new ParallelInterval(new AbstractIntervalAction[]
				{
					delay,
					_playlist.GetPauseAction()
				}),
				callback,
				_playlist.GetPlayAction()
			});
		}

		/// <summary>
		/// Builds the stop sequence with anticipation. success[k] counts matching reels for
		/// anticipator k, and progress[k] counts its reels already examined. Example with
		/// MinIconsForWin[0] = 3 on reels 0 to 4: if reels 0 and 1 match, success reaches 2 at reel
		/// 1, so after reel 1 stops, reels 2 to 4 speed up and reel 2 waits
		/// ContinueDurationAnticipating. If reels 0 to 2 all miss, at reel 2 the 2 reels left plus
		/// 0 matches are below 3, and the anticipator is marked completed.
		/// </summary>
		private AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
		{
			int[] progress = new int[config.AnticipationIcons.Length];
			int[] success = new int[config.AnticipationIcons.Length];
			bool[] anticipationCompleted = new bool[config.AnticipationIcons.Length];

			var list = new List<AbstractIntervalAction>();
			Vector2D velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

			// Restarts the reel stop sound each time the engine reports a reel changing direction;
			// it is attached at the start of the plan and detached at its end.
			Action<int> playstop = reel =>
			{
				var sound = sounds.GetStopReelSound();
				if (sound != null)
				{
					sound.Stop();
					sound.Play();
				}
			};

			list.Add(new FuncIntervalAction(() =>
			{
				engine.ReelDirectionChange += playstop;
			}));

			for (var reelNum = 0; reelNum < viewReels.Count; reelNum += 1)
			{
				var closureReel = reelNum;
				// Remembers where this reel's delay sits, so an active anticipation can swap it
				// for a longer one.
				var fastSpinIndex = list.Count;
				list.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
				list.Add(new FuncIntervalAction(() => engine.Stop(closureReel, viewReels[closureReel])));
				// Position just after this reel's stop action, where the acceleration steps are
				// inserted.
				var fastSpinIndex2 = list.Count;

				for (var anticipatorNum = 0; anticipatorNum < config.AnticipationIcons.Length; anticipatorNum++)
				{
					if (!anticipationCompleted[anticipatorNum] && Array.IndexOf(config.AnticipationReels[anticipatorNum], reelNum) != -1)
					{
						progress[anticipatorNum] += 1;
						int closureAnticipator = anticipatorNum;
						
						// Once only one more match is needed, this reel's pre-stop delay is
						// replaced so it keeps spinning longer.
						if (success[closureAnticipator] >= config.MinIconsForWin[0] - 1)
						{
							list[fastSpinIndex] = ActionPlans.Delay(config.ContinueDurationAnticipating);
						}

						if (viewReels[reelNum].All(icon => icon == _anticipationIcons[reelNum]))
						{
							success[closureAnticipator] += 1;
							// Acceleration is triggered only on the exact match that leaves one
							// more needed, so it is inserted once per anticipator.
							if (success[closureAnticipator] == config.MinIconsForWin[0] - 1)
							{
								var steps = new List<AbstractIntervalAction>();

								steps.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));

								steps.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
								steps.Add(new FuncIntervalAction(() =>
								{
									// Only the reels after the current one are accelerated, since
									// earlier reels have already been told to stop.
									for (int i = closureReel+1; i < engine.ReelConfig.ReelCount; i++)
									{
										engine.ChangeVelocity(i, velocity, config.AcceleratedDuration);
									}
								}));

								list.Insert(fastSpinIndex2, new SequenceInterval(steps));
							}
							else
							{
								list.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
							}

							int closureAnticipatorNum = anticipatorNum;

							list.Add(new FuncIntervalAction(() =>
							{
								anticipatorActivators[closureAnticipatorNum].Start(closureReel, closureAnticipator, config.AnticipationIcons[0],
									config.AnticipationIcons[0]);
								var sound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);

								if (sound != null)
								{
									sound.Play();
								}
							}));
						}
						else if ((config.AnticipationReels[anticipatorNum].Length - progress[anticipatorNum]) + success[closureAnticipator] < config.MinIconsForWin[0])
						{
							if (success[closureAnticipator] != 0)
							{
								list.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
								list.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));	
								int closureInt = anticipatorNum;
								bool isLose = success[anticipatorNum] < config.MinIconsForWin[0];
								list.Add(new FuncIntervalAction(() =>
								{
									for (int i = 0; i < config.AnticipationReels[closureAnticipator].Length; i++)
									{
										if (isLose)
										{
											anticipatorActivators[closureInt]
												.Stop(config.AnticipationReels[closureAnticipator][i], closureAnticipator, config.AnticipationIcons[0],
													config.AnticipationIcons[0]);
										}
										var sound = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][i], closureAnticipator);
										if (sound != null)
										{
											sound.Stop();
										}
									}
								}));

							}

							// A completed anticipator is skipped for the rest of the reels.
							anticipationCompleted[anticipatorNum] = true;
						}

					}
				}
			}

			list.Add(ActionPlans.Spin.WaitForSlotStop(engine));

			// Adds an extra 2000 pause when the first anticipator matched as many reels as there
			// are entries in _anticipationIcons.
			if (success[0] == _anticipationIcons.Length)
				list.Add(ActionPlans.Delay(2000));

			// Stops every anticipator sound on every reel, whatever happened during the stop.
			list.Add(new FuncIntervalAction(() =>
			{
				for (int i = 0; i < config.AnticipationIcons.Length; i++)
				{
					for (int j = 0; j < config.AnticipationReels[i].Length; j++)
					{
						var sound = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i);
						if (sound != null)
						{
							sound.Stop();
						}
					}
				}
			}));

			list.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
			list.Add(new FuncIntervalAction(
				() =>
				{
					engine.ReelDirectionChange -= playstop;
				}));

			return new SequenceInterval(list);
		}

		/// <summary>
		/// Fixed coordinates for the scatter video: reel 0, position 0, icon index 1.
		/// </summary>
		private class ScatterVideoDto
		{
			public readonly int ReelNumber;
			public readonly int IconPosition;
			public readonly int IconIndex;
			public readonly int AnimationNumber;
			public ScatterVideoDto(IGraphicsSlotParams slotParams)
			{
				ReelNumber = 0;
				IconPosition = 0;
				IconIndex = 1;
				// Derived from the grid size: for example 5 columns and 3 rows give 5*10 + 3 = 53.
				AnimationNumber = slotParams.SlotColumns*10 + slotParams.SlotRows;
			}
		}
	}
}
