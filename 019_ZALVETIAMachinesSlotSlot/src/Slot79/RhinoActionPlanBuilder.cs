/*
 * Builds the action plans that animate winning lines for regular spins, free spins and scatter
 * wins. Each build method prepares line animation data, asks GetWildsAnimation for a wild or rhino
 * animation and a blink duration, then runs that animation in parallel with line blinking and,
 * where used, the line sound. The wild animation is built only when a winning position holds an
 * icon from the triggered set, and its length then sets how fast the lines blink. GetBoundColor
 * maps alternate icon indexes to their origin index before the base color lookup.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
	class RhinoActionPlanBuilder : NWaysActionPlanBuilder
	{
		/// <summary>
		/// Wild icon indexes plus rhino icon indexes; ContainsWilds tests against this list and the
		/// animation builder receives the same list.
		/// </summary>
		readonly List<int> _triggeredIcons;
		readonly RhinoWildAnimationBuilder _animationBuilder;

		public RhinoActionPlanBuilder(
			ReelEngine engine, 
			ILineModel lineModel,
			IReelsLinesObject lineRenderer, 
			string animationName, 
			IList<IReelAnimationActivator> anticipatorActivator, 
			IReelAnimationActivator wildActivator,
			IReelAnimationActivator featureActivator,
			List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator) :
			base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, new List<int>(0))
		{
			// Union keeps one copy of each index, e.g. wild indexes {2, 3} and rhino {3, 17} give
			// {2, 3, 17}.
			_triggeredIcons = WildIcons.Select(w => w.IconIndex).Union(RhinoConstants.RHINO_ICONS).ToList();
			_animationBuilder = new RhinoWildAnimationBuilder(_triggeredIcons, engine);
		}

		public override AbstractIntervalAction BuildRegularLineAnimation
			(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
		{
			// Regular spins animate lines one at a time, unlike free spins and scatter wins, which
			// use all-lines data.
			AnimationLinesData animationData = CreateAnimationSingleLinesData(winLines, viewReels);

			float duration;
			AbstractIntervalAction wildAction = GetWildsAnimation(winLines, viewReels, config, out duration);

			// The line sound runs beside the repeated pair of wild and line animations, and all of
			// them use the duration from GetWildsAnimation so they stay in step.
			return new ParallelInterval(
				new RepeatInterval(new ParallelInterval(
					wildAction,
					ActionPlans.Line.StartLineAnimations(
						engine,
						lineRenderer,
						animationData,
						animationName,
						duration,
						config.BlinkIterations,
						WildIcons,
						WildEnumerator,
						viewReels,
						wildActivator
						)), 0),
				ActionPlans.Sounds.StartLineSound(engine, animationData, animationName, duration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator));
		}
		public override AbstractIntervalAction BuildFreeSpinsLineAnimation
			(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
		{
			// With no wins only the no-win delay is returned, so no wild animation or win sound is
			// started.
			if (winLines.Count == 0)
			{
				return ActionPlans.Delay(config.NoWinDelay);
			}

			AnimationLinesData animationData =
				CreateAnimationAllLinesData(winLines, viewReels, null);

			float duration;
			AbstractIntervalAction wildAction = GetWildsAnimation(winLines, viewReels, config, out duration);

			// The sequence starts the win sound, waits for the wild and line pair to finish, then
			// stops the sound.
			List<AbstractIntervalAction> animations = new List<AbstractIntervalAction>();
			animations.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));
			animations.Add(new ParallelInterval(
					wildAction,
					ActionPlans.Line.StartLineAnimations(
						engine,
						lineRenderer,
						animationData,
						animationName,
						duration,
						config.BlinkIterations,
						WildIcons,
						WildEnumerator,
						viewReels,
						wildActivator))
				);
			animations.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));

			return new SequenceInterval(animations);
		}
		public override AbstractIntervalAction BuildScatterLineAnimation
			(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
		{
			// With more than one win line all lines are shown first; otherwise one empty item
			// stands in front of the scatter item added below.
			AnimationLinesData animationData = winLines.Count > 1 
				? CreateAnimationAllLinesData(winLines, viewReels, null)
				: new AnimationLinesData() { new AnimationLinesDataItem() };

			// Requires a win line with LineIndex 0; First throws InvalidOperationException when
			// none exists, including on an empty list.
			Line scatterLine = winLines.First(l => l.LineIndex == 0);
			AnimationLinesDataItem scatterAnimationItem = new AnimationLinesDataItem();
			if (scatterLine != null)
			{
				foreach (int index in scatterLine.IconsIndexes)
				{
					// Each scatter position gets a yellow outline taken from the line model's
					// bound line for that symbol.
					scatterAnimationItem.LinesBatch.Add(new ColoringLine(Evtero.Color.Yellow, lineModel.GetSymbolBoundLine(index).Line));

					// Positions are numbered row by row, e.g. with 5 reels index 7 gives reel 7 %
					// 5 = 2 and row 7 / 5 = 1, and viewReels is read as [reel][row].
					int reelIndex = index % reelCount;
					int lineIndex = index / reelCount;
					int iconIndex = viewReels[reelIndex][lineIndex];

					scatterAnimationItem.IconsBatch.Add(
						new IconIndex(reelIndex, lineIndex, iconIndex, true));
				}
			}

			animationData.Add(scatterAnimationItem);

			float duration;
			AbstractIntervalAction wildAction = GetWildsAnimation(winLines, viewReels, config, out duration);

			// The start-spin sound is stopped at the same moment the scatter animations begin.
			return new ParallelInterval(
				ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()),
				new ParallelInterval(
					wildAction,
					ActionPlans.Line.StartLineAnimations(
						engine,
						lineRenderer,
						animationData,
						animationName,
						duration,
						config.BlinkIterations,
						WildIcons,
						WildEnumerator,
						viewReels,
						wildActivator
						)),
				ActionPlans.Sounds.StartLineSound(engine, animationData, animationName, duration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator));
		}

		/// <summary>
		/// When a triggered icon is on a win line, the blink duration is half the wild animation's
		/// length split across the blink iterations, e.g. 3000 ms and 3 iterations give 500 ms;
		/// otherwise an empty action and the configured BlinkDuration are used.
		/// </summary>
		AbstractIntervalAction GetWildsAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, out float blinkDuration)
		{
			bool containsWilds = ContainsWilds(winLines, viewReels);

			AbstractIntervalAction wild =
				containsWilds ? _animationBuilder.Build(winLines, viewReels) : new EmptyIntervalAction();

			blinkDuration = containsWilds ?
				(((wild.DurationInMilliseconds / 2) / config.BlinkIterations)) : config.BlinkDuration;

			return wild;
		}

		/// <summary>
		/// Returns on the first triggered icon found; an empty winLines list gives false.
		/// </summary>
		bool ContainsWilds(List<Line> winLines, List<List<int>> viewReels)
		{
			foreach (Line line in winLines)
			{
				foreach (int index in line.IconsIndexes)
				{
					int reelIndex = index % reelCount;
					int lineIndex = index / reelCount;
					int iconIndex = viewReels[reelIndex][lineIndex];

					if (_triggeredIcons.Contains(iconIndex))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Alternate indexes of each group take their origin's bound color, e.g. 14 maps to 2; wild
		/// is checked before rhino and bonus, and other indexes pass unchanged.
		/// </summary>
		protected override Color GetBoundColor(int index)
		{
			if (RhinoConstants.WILD_ICONS.Contains(index))
			{
				index = RhinoConstants.ORIGIN_WILD_ICON_INDEX;
			}
			else if (RhinoConstants.RHINO_ICONS.Contains(index))
			{
				index = RhinoConstants.ORIGIN_RHINO_ICON_INDEX;
			}
			else if (RhinoConstants.BONUS_ICONS.Contains(index))
			{
				index = RhinoConstants.ORIGIN_BONUS_ICON_INDEX;
			}

			return base.GetBoundColor(index);
		}
	}
}
