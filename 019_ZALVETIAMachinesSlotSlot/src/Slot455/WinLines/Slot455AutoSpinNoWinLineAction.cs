/*
 * Builds the auto-spin win presentation. With no win lines it is only a short delay. Otherwise,
 * every winning animated icon starts, holds for AnimationDuration and stops, and these all run in
 * parallel with the base class's line blink, between playing and stopping a win sound.
 * GetAnimationData gathers icons from non-scatter lines without duplicates. It also adds top-row
 * tall icons whose reel has a collected cell lower down, and any tall icon switches the sound to
 * the bear win sound.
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
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.WinLines
{
	internal class Slot455AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
	{
		private const int AnimationDuration = 3000;
		private const int Delay = 100;
		private readonly SoundPlayerNode _bearWinSound;
		private readonly int _tallIconId;

		public Slot455AutoSpinNoWinLineAction(IReelEngine engine,
			List<List<int>> viewReels,
			IEnumerable<Line> winLines,
			ILineModel lineModel,
			IReelsLinesObject lineRenderer,
			ISpinConfig config,
			SoundPlayerNode winSound,
			SoundPlayerNode fsSound,
			SoundPlayerNode bearWinSound,
			int freeSpinIconId = -1,
			int tallIconId = -1)
			: base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound, freeSpinIconId)
		{
			_bearWinSound = bearWinSound;
			_tallIconId = tallIconId;
		}

		protected override AbstractIntervalAction Build()
		{
			return WinLines.Length == 0 ? new DelayAction(Delay) : AllLineBlinkAction(true);
		}

		protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating)
		{
			var actions = new List<AbstractIntervalAction>();
			var allIconsData = GetAnimationData();

			for (var i = 0; i < allIconsData.IconsBatch.Count; i++)
			{
				var iconInfo = allIconsData.IconsBatch[i];
				if (!iconInfo.IsAnimated)
				{
					continue;
				}

				// Each icon's sequence runs alongside the others inside the ParallelInterval built
				// below.
				var iconStatesPolicy = new SequenceInterval(
					StartAnimationOnIcon(iconInfo.Reel, iconInfo.Line),
					new EmptyIntervalAction(AnimationDuration),
					StopAnimationOnIcon(iconInfo.Reel, iconInfo.Line));
				actions.Add(iconStatesPolicy);
			}

			// The bear sound replaces the normal win sound as soon as any collected icon has the
			// tall icon's drawable index.
			var showSound = allIconsData.IconsBatch.Any(i => i.DrawableIndex == _tallIconId) ? _bearWinSound : WinSound ;
			AbstractIntervalAction playSoundAction = new PlaySoundAction(showSound);
			AbstractIntervalAction stopSoundAction = new StopSoundAction(showSound);
			// A win made only of one scatter line plays no sound: both sound steps become
			// zero-length empty actions.
			if (WinLines.Length == 1 && WinLines[0].IsScatter)
			{
				playSoundAction = new EmptyIntervalAction(0);
				stopSoundAction = new EmptyIntervalAction(0);
			}
			
			// The base line blink is one more parallel branch, so it runs at the same time as the
			// icon animations.
			actions.Add(base.AllLineBlinkAction(isRepeating));

			var result = new SequenceInterval(
				playSoundAction,
				new ParallelInterval(actions),
				stopSoundAction);

			return result;
		}

		protected override AnimationLinesDataItem GetAnimationData()
		{
			var result = new AnimationLinesDataItem();
			var reelCount = Engine.ReelConfig.ReelCount;
			var lineCount = Engine.ReelConfig.LineCount;
			// One flag per cell, indexed reelCount * row + reel for rows below LineCount, so an
			// icon on several lines is added once; for example, with 5 reels the cell on reel 2,
			// row 1 is index 7.
			var alreadyAdded = new bool[reelCount * lineCount];

			foreach (var line in WinLines)
			{
				if (line.IsScatter)
				{
					continue;
				}

				foreach (var iconIndex in line.IconsIndexes)
				{
					if (!alreadyAdded[iconIndex])
					{
						result.IconsBatch.Add(GetIconInfo(iconIndex));
						alreadyAdded[iconIndex] = true;
					}
				}
			}

			// A tall icon is looked for only in the top row (index equal to the reel), and it is
			// added only if a lower cell of the same reel was already collected from a win line.
			for (var i = 0; i < ViewReels.Count; i++)
			{
				if (ViewReels[i][0] != _tallIconId)
				{
					continue;
				}
				
				var index = reelCount * 0 + i;
				var winLinesContains = CheckWinlines(i,alreadyAdded);
				if (!alreadyAdded[index] && winLinesContains)
				{
					result.IconsBatch.Add(GetIconInfo(index));
					alreadyAdded[index] = true;
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Checks rows 1 to LineCount − 1 of one reel and skips row 0, the tall icon's own cell;
		/// with 5 reels and 3 rows, reel 2 checks indexes 7 and 12 and returns at the first flagged
		/// one.
		/// </summary>
		private bool CheckWinlines(int reelIndex, bool[] alreadyAdded)
		{
			var lineCount = Engine.ReelConfig.LineCount;
			var reelCount = Engine.ReelConfig.ReelCount;
			for (var j = 1; j < lineCount; j++)
			{
				var index = reelCount * j + reelIndex;
				if (alreadyAdded[index])
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
