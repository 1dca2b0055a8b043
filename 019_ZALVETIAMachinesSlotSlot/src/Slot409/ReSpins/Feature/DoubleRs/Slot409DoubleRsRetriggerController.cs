/*
 * Turns respin retrigger symbols into their mapped icons on the two grids and refreshes the respin
 * counters. Icons found on the current spin's view reels are split by reel index into a left set
 * (reel below ReelCount) and a right set, and right reels are shifted down to the right grid's own
 * numbering. Each side that has icons plays the retrigger sound and starts a "disappear" animation
 * that swaps the icon's drawable once it finishes. After a fixed wait the sound stops, and only
 * the sides that had icons get new counter text and a win effect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotMode;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.Sound;
using Evtero;
using Evtero.Entities;
using Evtero.Ext;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs
{
	internal class Slot409DoubleRsRetriggerController
	{
		/// <summary>
		/// Wait passed to GameTimer.Wait before the sound stops and the counters update.
		/// </summary>
		private const int AnimationDelay = 600;

		private readonly Slot409SoundController _soundController;
		private readonly Slot409DoubleRsCounterProvider _rsCounterProvider;
		private readonly Slot409ReSpinsCounterAggregationController _reSpinsCounterAggregationController;
		private readonly Slot409ParamsConfig _paramsConfig;
		private readonly IResponseProvider<Slot409MaasSpinModel> _responseProvider;
		private readonly ISlotModeEnginesProvider _doubleRsLeftReelEnginesProvider;
		private readonly ISlotModeEnginesProvider _doubleRsRightReelEnginesProvider;
		private readonly Slot409IconsConfig _iconsConfig;

		public Slot409DoubleRsRetriggerController(
			Slot409SoundController soundController,
			Slot409DoubleRsCounterProvider rsCounterProvider,
			Slot409ReSpinsCounterAggregationController reSpinsCounterAggregationController,
			Slot409ParamsConfig paramsConfig,
			IResponseProvider<Slot409MaasSpinModel> responseProvider,
			ISlotModeEnginesProvider doubleRsLeftReelEnginesProvider,
			ISlotModeEnginesProvider doubleRsRightReelEnginesProvider,
			Slot409IconsConfig iconsConfig)
		{
			_soundController = soundController;
			_rsCounterProvider = rsCounterProvider;
			_reSpinsCounterAggregationController = reSpinsCounterAggregationController;
			_paramsConfig = paramsConfig;
			_responseProvider = responseProvider;
			_doubleRsLeftReelEnginesProvider = doubleRsLeftReelEnginesProvider;
			_doubleRsRightReelEnginesProvider = doubleRsRightReelEnginesProvider;
			_iconsConfig = iconsConfig;
		}

		public async Task RetriggerProcessAsync(CancellationToken token)
		{
			var retriggerIcons = _responseProvider.Current.ViewReels.Find(_iconsConfig.RsRetriggerIndexes);
			// With no retrigger icons nothing plays and the counters stay unchanged.
			if (retriggerIcons.IsNullOrEmpty()) return;

			// With ReelCount 5, reel 3 is on the left grid and reel 7 on the right grid.
			var leftGridIcons = retriggerIcons.Where(i => i.Reel < _paramsConfig.ReelCount).ToList();
			var rightGridIcons = retriggerIcons.Where(i => i.Reel >= _paramsConfig.ReelCount).ToList();
			foreach (IconIndex icon in rightGridIcons)
			{
				// This changes the found IconIndex objects themselves, so reel 7 becomes reel 2 on
				// the right grid's engines.
				icon.Reel -= _paramsConfig.ReelCount;
			}

			RetriggerProcess(leftGridIcons, _doubleRsLeftReelEnginesProvider);
			RetriggerProcess(rightGridIcons, _doubleRsRightReelEnginesProvider);

			// The wait is fixed and does not depend on when the disappear animations finish.
			await GameTimer.Wait(AnimationDelay, token: token);
			_soundController.StopReTriggerSound();

			if(!leftGridIcons.IsNullOrEmpty())
			{
				_reSpinsCounterAggregationController.SetText("GRID_0", _rsCounterProvider.GetCounterByTag("GRID_0").ReSpinCount);
				_reSpinsCounterAggregationController.Win("GRID_0");
			}

			if (!rightGridIcons.IsNullOrEmpty())
			{
				_reSpinsCounterAggregationController.SetText("GRID_1", _rsCounterProvider.GetCounterByTag("GRID_1").ReSpinCount);
				_reSpinsCounterAggregationController.Win("GRID_1");
			}
		}

		/// <summary>
		/// Works on one grid's icons with that grid's engines; an empty list plays no sound.
		/// </summary>
		private void RetriggerProcess(IList<IconIndex> icons, ISlotModeEnginesProvider enginesProvider)
		{
			if (icons.IsNullOrEmpty()) return;

			_soundController.PlayReTriggerSound();

			foreach (IconIndex icon in icons)
			{
				// The engine is picked by the icon's Line, and the entity is taken from that
				// engine by Reel.
				IReelEngine engine = enginesProvider.ReelEngines[icon.Line];
				Entity entity = engine.GetStopedEntity(icon.Reel);
				Index drawIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
				// When the drawable has no mapping, the ignored TryGetValue result leaves toIcon
				// at 0.
				_iconsConfig.RetriggerIconsMapping.TryGetValue(icon.DrawableIndex, out int toIcon);

				// The swap runs in the completion callback, so the new icon appears only after
				// "disappear" ends; each loop pass captures its own entity and toIcon.
				engine.StartAnimation(entity, "disappear", () =>
				{
					entity.Set(drawIndex, toIcon);
				});
			}
		}
	}
}
