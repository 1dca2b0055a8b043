/*
 * Pays out scatter and chest values in the two-grid respin feature and shows them on the footer
 * win amount and the per-grid panels. BeginRsProcessAsync runs first: it resets the running total,
 * then handles GRID_0 and then GRID_1, animating each grid's scatters and writing their coins to
 * that grid's black and brown panels and to the shared GRID_2 white panel. ProcessAsync then, per
 * grid, lets new brown chests collect the grid's scatters and new black chests collect its chests
 * and scatters; after both grids are done, new white chests on either side collect from
 * everything. Every chest then goes through the post-processor and has its final value added to
 * the footer and panels through UpdatePanelAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.Sound;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs
{
	public class Slot409DoubleRsChestFlowProcessor : ISlot409RsChestFlowProcessor
	{
		private readonly FooterWinAmountController _winAmountController;
		private readonly Slot409SoundController _soundController;
		private readonly ISlot409ChestFlowPostProcessor _chestFlowPostProcessor;
		private readonly Slot409ReSpinsPanelAggregationController _reSpinsPanelAggregationController;
		private readonly ISlot409StickyIconsProvider _stickyIconsProvider;
		private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
		/// <summary>
		/// Running sum of scatter coins from both grids, shown on the GRID_2 white panel; for
		/// example, scatters of 5 and 10 on GRID_0 and 20 on GRID_1 show 5, 15 and then 35.
		/// </summary>
		private long _whitChestAccumulatedWin;

		public Slot409DoubleRsChestFlowProcessor(
			Slot409SoundController soundController,
			ISlot409ChestFlowPostProcessor chestFlowPostProcessor,
			Slot409ReSpinsPanelAggregationController reSpinsPanelAggregationController,
			FooterWinAmountController winAmountController,
			ISlot409StickyIconsProvider stickyIconsProvider,
			IResponseProvider<Slot409MaasSpinModel> spinModel)
		{
			_soundController = soundController;
			_chestFlowPostProcessor = chestFlowPostProcessor;
			_reSpinsPanelAggregationController = reSpinsPanelAggregationController;
			_winAmountController = winAmountController;
			_stickyIconsProvider = stickyIconsProvider;
			_spinModel = spinModel;
		}

		public async Task BeginRsProcessAsync(CancellationToken token)
		{
			// Reset here so a new round does not carry the previous round's total into the white
			// panel.
			_whitChestAccumulatedWin = 0;

			// The awaits run one after the other, so GRID_1 starts only when GRID_0 is done and
			// its white total continues from GRID_0's sum.
			await BeginRsProcessAsync("GRID_0", _stickyIconsProvider.GetScatters("GRID_0"), token);
			await BeginRsProcessAsync("GRID_1", _stickyIconsProvider.GetScatters("GRID_1"), token);
		}

		public async Task ProcessAsync(CancellationToken token)
		{
			// Brown chests run before black ones in each grid, so a black chest that collects a
			// brown chest adds the value the brown chest just raised with SetValue, when the
			// provider returns those same controls.
			await ProcessBrownChestsAsync("GRID_0", token);
			await ProcessBlackChestsAsync("GRID_0", token);

			await ProcessBrownChestsAsync("GRID_1", token);
			await ProcessBlackChestsAsync("GRID_1", token);

			// White chests run last, after both grids, because they collect from every chest and
			// scatter, including values raised above.
			await ProcessWhiteChestsAsync("GRID_0", token);
			await ProcessWhiteChestsAsync("GRID_1", token);
		}

		private async Task BeginRsProcessAsync(string tag, IList<Slot409StickyIconUiControl> scatters, CancellationToken token)
		{
			_soundController.PlayRsWinSound();
			// All scatter win animations play together, and WithCancellation lets this await end
			// on the token.
			await Slots.Common.Helpers.TaskExtensions.WithCancellation(Task.WhenAll(scatters.Select(c => c.WinAsync(token))), token);
			_soundController.StopRsWinSound();

			_reSpinsPanelAggregationController.Highlight(tag, Slot409ChestType.Black);
			_reSpinsPanelAggregationController.Highlight(tag, Slot409ChestType.Brown);
			_reSpinsPanelAggregationController.Highlight("GRID_2", Slot409ChestType.White);

			// Per-grid sum written to both the black and the brown panel; scatters of 5 and 10
			// show 5 and then 15.
			long chestWinAmount = 0;
			foreach (Slot409StickyIconUiControl scatter in scatters)
			{
				long scatterWin = (long)scatter.CoinsValue;
				chestWinAmount += scatterWin;

				_whitChestAccumulatedWin += scatterWin;

				// The footer receives each scatter's own amount, so its increases add up to the
				// same total as the panels.
				_winAmountController.UpdateAmount(scatterWin, 1000);
				_reSpinsPanelAggregationController.SetValue(tag, Slot409ChestType.Black, chestWinAmount);
				_reSpinsPanelAggregationController.SetValue(tag, Slot409ChestType.Brown, chestWinAmount);
				_reSpinsPanelAggregationController.SetValue("GRID_2", Slot409ChestType.White, _whitChestAccumulatedWin);

				// Awaiting each scatter's animation keeps the panel updates in step with the
				// animations.
				await scatter.AnimAsync(token);
			}
		}

		private async Task ProcessBlackChestsAsync(string slotTag, CancellationToken token)
		{
			foreach (Slot409StickyIconUiControl blackChest in _stickyIconsProvider.GetNewBlackChests(slotTag))
			{
				await blackChest.WinAsync(token);
				blackChest.Highlight();
				foreach (Slot409StickyIconUiControl chestOrScatter in _stickyIconsProvider.GetBrownBlackChestsAndScatters(slotTag))
				{
					// Skipping the chest itself stops it adding its own value; zero-value icons
					// are skipped with no animation. A black chest of 0 with a brown chest of 30
					// and a scatter of 5 ends at 35.
					if (chestOrScatter.IconIndex.Equals(blackChest.IconIndex) || chestOrScatter.CoinsValue == 0) continue;
					// The animation starts before SetValue and is awaited after it, so the value
					// changes while the icon plays.
					Task collector = chestOrScatter.AnimAsync(token);
					blackChest.SetValue(blackChest.CoinsValue + chestOrScatter.CoinsValue);
					await collector;
				}
				blackChest.Idle();

				await _chestFlowPostProcessor.PostProcessAsync(blackChest, token);
				// Only the first overload adds to the footer, so the chest value reaches the
				// footer once while both panels receive it at the same time.
				await Slots.Common.Helpers.TaskExtensions.WithCancellation(Task.WhenAll(
					UpdatePanelAsync(slotTag, blackChest.CoinsValue, Slot409ChestType.Black, token),
					UpdatePanelAsync("GRID_2", Slot409ChestType.White, blackChest.CoinsValue, token)), token);
			}
		}

		/// <summary>
		/// Brown chests add every scatter on their grid with no self or zero check; scatters of 5
		/// and 10 raise a brown chest of 0 to 15.
		/// </summary>
		private async Task ProcessBrownChestsAsync(string slotTag, CancellationToken token)
		{
			foreach (Slot409StickyIconUiControl brownChest in _stickyIconsProvider.GetNewBrownChests(slotTag))
			{
				await brownChest.WinAsync(token);
				brownChest.Highlight();
				foreach (Slot409StickyIconUiControl scatter in _stickyIconsProvider.GetScatters(slotTag))
				{
					Task scatterCollector = scatter.AnimAsync(token);
					brownChest.SetValue(brownChest.CoinsValue + scatter.CoinsValue);
					await scatterCollector;
				}
				brownChest.Idle();
				await _chestFlowPostProcessor.PostProcessAsync(brownChest, token);
				await Slots.Common.Helpers.TaskExtensions.WithCancellation(Task.WhenAll(
					UpdatePanelAsync(slotTag, brownChest.CoinsValue, Slot409ChestType.Black, token),
					UpdatePanelAsync("GRID_2", Slot409ChestType.White, brownChest.CoinsValue, token)), token);
			}
		}

		private async Task ProcessWhiteChestsAsync(string slotSide, CancellationToken token)
		{
			foreach (Slot409StickyIconUiControl whiteChest in _stickyIconsProvider.GetNewWhiteChests(slotSide))
			{
				await whiteChest.WinAsync(token);
				whiteChest.Highlight();
				// "Regular" matches icons on both grids, so a white chest collects from both
				// sides.
				foreach (Slot409StickyIconUiControl chestOrScatter in _stickyIconsProvider.GetAllChestsAndScatters("Regular"))
				{
					if (chestOrScatter.IconIndex.Equals(whiteChest.IconIndex) || chestOrScatter.CoinsValue == 0) continue;
					Task collector = chestOrScatter.AnimAsync(token);
					whiteChest.SetValue(whiteChest.CoinsValue + chestOrScatter.CoinsValue);
					await collector;
				}
				whiteChest.Idle();

				await _chestFlowPostProcessor.PostProcessAsync(whiteChest, token);
				await UpdatePanelAsync("GRID_2", whiteChest.CoinsValue, Slot409ChestType.White, token);
			}
		}

		/// <summary>
		/// Adds the amount to the footer and then to the panel; its argument order (tag, value,
		/// type) sets it apart from the panel-only overload below.
		/// </summary>
		private Task UpdatePanelAsync(string tag, double coinsValue, Slot409ChestType chestType, CancellationToken token)
		{
			_winAmountController.UpdateAmount((long)coinsValue, 1000);
			return UpdatePanelAsync(tag, chestType, coinsValue, token);
		}

		private Task UpdatePanelAsync(string tag, Slot409ChestType chestType, double value, CancellationToken token)
		{
			// AddValue adds onto the panel's current value, then the panel's animation task is
			// returned to the caller.
			_reSpinsPanelAggregationController.AddValue(tag, chestType, value);
			return _reSpinsPanelAggregationController.AnimAsync(tag, chestType, token);
		}

		/// <summary>
		/// Returns 0 when ChestRewards, its list or a matching grid/chest entry is missing.
		/// </summary>
		private long GetChestReward(Slot409GridType gridType, Slot409ChestType chestType)
		{
			return _spinModel.Current.ChestRewards
				?.ChestsReward
				?.FirstOrDefault(i => i.ChestType == chestType && i.GridType == gridType)
				?.Reward ?? 0;
		}
	}
}
