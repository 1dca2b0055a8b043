/*
 * Builds the Slot451 win presentation for auto spins. With no win lines it is a plain delay.
 * Otherwise it plays a sound around a parallel group that holds per-icon start, delay and stop
 * animations, alongside the base class's repeating line blink. Icons are gathered once each from
 * non-scatter lines. A reel's top cell is added as well when it holds the tall icon and a lower
 * cell on that reel already won. The tall icon also switches the win sound to the bear sound.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.WinLines
{
	internal class Slot451AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
	{
		private readonly Slot451ReelStopConfig _reelStopConfig;
		private readonly SoundPlayerNode _bearWinSound;
		private readonly int _tallIconId;

		public Slot451AutoSpinNoWinLineAction(
			Slot451ReelStopConfig reelStopConfig, IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel,
			IReelsLinesObject lineRenderer, ISpinConfig config, SoundPlayerNode winSound,
			SoundPlayerNode fsSound, SoundPlayerNode bearWinSound,
			int freeSpinIconId = -1, int tallIconId = -1
		) : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound, freeSpinIconId)
		{
			_reelStopConfig = reelStopConfig;
			_bearWinSound = bearWinSound;
			_tallIconId = tallIconId;
		}

		protected override AbstractIntervalAction Build()
		{
			return WinLines.Length == 0
				? new DelayAction(_reelStopConfig.EmptyWinDelay)
				: AllLineBlinkAction(true);
		}

		protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating)
		{
			var actions = new List<AbstractIntervalAction>();
			var animationData = GetAnimationData();
			// Only icons flagged as animated get their own start, delay and stop sequence. The
			// others are left to the base line blink.
			for (int i = 0; i < animationData.IconsBatch.Count; i++)
			{
				var icon = animationData.IconsBatch[i];
				if (icon.IsAnimated)
				{
					var startAction = StartAnimationOnIcon(icon.Reel, icon.Line);
					var stopAction = StopAnimationOnIcon(icon.Reel, icon.Line);
					var seq = new SequenceInterval(startAction,
						new EmptyIntervalAction(_reelStopConfig.IconWinAnimationDelay), stopAction);
					actions.Add(seq);
				}
			}

			// The bear sound replaces the regular win sound when any gathered icon draws the tall
			// icon id. With the default id of -1 that needs a drawable index of -1.
			var hasIcon = animationData.IconsBatch.Any(i => i.DrawableIndex == _tallIconId);
			var sound = hasIcon ? _bearWinSound : WinSound;
			AbstractIntervalAction pSound = new PlaySoundAction(sound);
			AbstractIntervalAction sSound = new StopSoundAction(sound);
			// A lone scatter line gets zero-length placeholders in place of the sound actions, so
			// the outer sequence keeps its shape but stays silent.
			if (WinLines.Length == 1 && WinLines[0].IsScatter)
			{
				pSound = new EmptyIntervalAction(0);
				sSound = new EmptyIntervalAction(0);
			}

			actions.Add(base.AllLineBlinkAction(isRepeating));
			// Sound start and stop run outside the parallel group, so the sound stops only after
			// the longest animation or blink has finished.
			return new SequenceInterval(pSound, new ParallelInterval(actions), sSound);
		}

		protected override AnimationLinesDataItem GetAnimationData()
		{
			var result = new AnimationLinesDataItem();

			var reelsCount = Engine.ReelConfig.ReelCount;
			var linesCount = Engine.ReelConfig.LineCount;
			// Cells use flat indices of row times ReelCount plus reel, with rows counted by
			// LineCount. The flags stop a cell shared by several lines from being added twice.
			var addedIcons = new bool[reelsCount * linesCount];
			foreach (var winLine in WinLines)
			{
				if (winLine.IsScatter)
				{
					continue;
				}

				foreach (var icon in winLine.IconsIndexes)
				{
					if (addedIcons[icon])
					{
						continue;
					}

					result.IconsBatch.Add(GetIconInfo(icon));
					addedIcons[icon] = true;
				}
			}

			var firstItems = ViewReels.Count;
			// The top cell's flat index equals the reel index. Example: with 5 reels, a tall icon
			// on reel 2 whose row-1 cell (index 7) already won adds index 2.
			for (int i = 0; i < firstItems; i++)
			{
				if (ViewReels[i][0] == _tallIconId)
				{
					var iterator = Engine.ReelConfig.ReelCount;
					var colIndex = iterator * 0 + i;
					var winLines = CheckWinlines(i, addedIcons);
					if (!addedIcons[colIndex] && winLines)
					{
						result.IconsBatch.Add(GetIconInfo(colIndex));
						addedIcons[colIndex] = true;
					}
				}
			}

			return result;
		}

		private bool CheckWinlines(int reelIndex, bool[] alreadyAdded)
		{
			// Row 0 is skipped, because the caller checks and adds the top cell itself.
			for (int i = 1; i < Engine.ReelConfig.LineCount; i++)
			{
				var colIndex = Engine.ReelConfig.ReelCount * i + reelIndex;
				if (alreadyAdded[colIndex])
				{
					return true;
				}
			}

			return false;
		}
	}
}
