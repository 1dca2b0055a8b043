/*
 * Plays a one-off highlight on the icons of the current spin's winning lines. It collects each
 * distinct winning icon with its reel, row and icon id, and picks the first icon sound any engine
 * provides. It then builds one series on the frame pulse: start the sound, start the "repeated"
 * animation on each icon, wait AnimationDelay, stop each animation, and stop the sound. Reels are
 * routed to reel engines by a fixed mapping in GetReelEngineByReel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ReelsEngine.V2ToV3Migration;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Icons;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.Animation
{
	public class Slot409IconAnimationController
	{
		private const int AnimationDelay = 3000;

		private readonly Slot409ParamsConfig _paramsConfig;
		private readonly Slot409ReelEnginesConfig _reelEnginesConfig;
		private readonly IResponseProvider<Slot409MaasSpinModel> _spinResponseProvider;
		private readonly IFramePulse _framePulse;
		private readonly IMultiReelEngine _reelEngines;

		public Slot409IconAnimationController(Slot409ParamsConfig paramsConfig,
			Slot409ReelEnginesConfig reelEnginesConfig,
			IResponseProvider<Slot409MaasSpinModel> spinResponseProvider, IFramePulse framePulse,
			IMultiReelEngine reelEngines)
		{
			_paramsConfig = paramsConfig;
			_reelEnginesConfig = reelEnginesConfig;
			_spinResponseProvider = spinResponseProvider;
			_framePulse = framePulse;
			_reelEngines = reelEngines;
		}

		public Task PlayIconsAnimationAsync(CancellationToken token)
		{
			List<Line> winLines = _spinResponseProvider.Current.WinLines;
			List<Slot409IconModel> iconsToAnimate = new List<Slot409IconModel>();
			var animationActions = new List<AbstractIntervalAction>();
			var stopAnimationActions = new List<AbstractIntervalAction>();

			foreach (Line line in winLines)
			{
				foreach (int icon in line.IconsIndexes)
				{
					// Icon indexes are flat and row-major: with ReelCount 5, index 7 gives reel 7
					// % 5 = 2 and row 7 / 5 = 1, and ViewReels[2][1] is that cell's icon id.
					var reelId = icon % _paramsConfig.ReelCount;
					var viewReel = _spinResponseProvider.Current.ViewReels[reelId][icon / _paramsConfig.ReelCount];
					// Reels listed in FreeSpinBigIconEngineReelIndexes collapse every row to row
					// 0, so several winning cells on such a reel become one entry.
					var animLine = _reelEnginesConfig.FreeSpinBigIconEngineReelIndexes.Contains(reelId)
						? 0
						: icon / _paramsConfig.ReelCount;
					// The duplicate check builds a new model and relies on Slot409IconModel's
					// equality, so whether repeats across lines are merged depends on how that
					// type compares.
					if (!iconsToAnimate.Contains(new Slot409IconModel(reelId, animLine, viewReel)))
					{
						iconsToAnimate.Add(new Slot409IconModel(reelId, animLine, viewReel));
					}
				}
			}

			// With no win lines, or no icons on them, nothing is queued and an already completed
			// task is returned.
			if (iconsToAnimate.IsNullOrEmpty())
			{
				return Task.CompletedTask;
			}

			// The sound is chosen before the actions are built, so both the play and the stop
			// steps below use the same instance, or neither is added when no icon has a sound.
			ISoundPlayerWrapper sound = GetSound(iconsToAnimate);
			if (sound != null)
			{
				animationActions.Add(new PlaySoundAction(sound));
			}

			foreach (Slot409IconModel icon in iconsToAnimate)
			{
				animationActions.Add(StartAnimationOnIcon(icon.Reel, icon.Line));
				stopAnimationActions.Add(StopAnimationOnIcon(icon.Reel, icon.Line));
			}

			// All start actions come before this single delay and all stop actions after it, so
			// every icon animates for the same span.
			animationActions.Add(new DelayAction(AnimationDelay));
			animationActions.AddRange(stopAnimationActions);

			if (sound != null)
			{
				animationActions.Add(new StopSoundAction(sound));
			}

			return _framePulse
				.StartActionAsync(new SeriesAction(animationActions), token)
				.WithCancellation(token);
		}

		private AbstractIntervalAction StartAnimationOnIcon(int reel, int line)
		{
			ReelEngine engine = GetReelEngineByReel(reel);
			return new FuncIntervalAction(() =>
			{
				// The entity is looked up when the action runs, not when it is built. Column 0 is
				// always used with the stored row, and a missing engine or entity makes the step
				// do nothing.
				var entity = engine?.GetForceStopedEntity(0, line);
				if (entity != null)
				{
					engine.StartAnimation(entity, "repeated");
				}
			}, doActionOnEnd: true);
		}

		private AbstractIntervalAction StopAnimationOnIcon(int reel, int line)
		{
			ReelEngine engine = GetReelEngineByReel(reel);
			return new FuncIntervalAction(() =>
			{
				// Uses the same lookup as StartAnimationOnIcon, so it stops the entity that the
				// matching start action animated if that entity is still there.
				var entity = engine?.GetForceStopedEntity(0, line);
				if (entity != null)
				{
					engine.StopAnimation(entity, "repeated");
				}
			}, doActionOnEnd: true);
		}

		/// <summary>
		/// Fixed routing: reel 0 uses engine 1, reel 4 uses engine 2, and every other reel uses
		/// engine 3; engine 0 is never chosen here.
		/// </summary>
		private ReelEngine GetReelEngineByReel(int reel)
		{
			if (reel == 0)
			{
				return _reelEngines.ReelEngines[1];
			}
			if (reel == 4)
			{
				return _reelEngines.ReelEngines[2];
			}
			return _reelEngines.ReelEngines[3];
		}

		private ISoundPlayerWrapper GetSound(List<Slot409IconModel> iconsToAnimate)
		{
			// Icons are checked in collection order and the first non-null sound wins; the result
			// is null if no icon has one.
			return iconsToAnimate
				.Select(icon => GetReelEngineByReel(icon.Reel).IconModel.GetIconSound(icon.Id))
				.FirstOrDefault(sound => sound != null);
		}
	}
}
