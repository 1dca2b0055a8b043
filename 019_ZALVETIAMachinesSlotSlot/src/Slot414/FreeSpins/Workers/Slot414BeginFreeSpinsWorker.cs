/*
 * Worker that enters free spins. It awaits the switch to the free-spins reel engine, then fills
 * that engine's top row with random high icons. Finally it shows the custom free-spins indicator
 * and enables the static jackpot panel named Custom.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Icons;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.FreeSpins.Workers
{
	public class Slot414BeginFreeSpinsWorker : IWorker
	{
		private readonly IMultiModeSlotSwitcher _slotSwitcher;

		private readonly Slot414SwitcherConfig _switcherConfig;

		private readonly ICustomFreeSpinsIndicatorController _indicatorController;

		private readonly ISlot414TopTapesReplacer _topTapesReplacer;

		private readonly IActiveJackpotPanelController _jackpotPanel;

		public Slot414BeginFreeSpinsWorker(
			IMultiModeSlotSwitcher slotSwitcher,
			Slot414SwitcherConfig switcherConfig,
			ICustomFreeSpinsIndicatorController indicatorController,
			ISlot414TopTapesReplacer topTapesReplacer,
			IActiveJackpotPanelController jackpotPanel)
		{
			_slotSwitcher = slotSwitcher;
			_switcherConfig = switcherConfig;
			_indicatorController = indicatorController;
			_topTapesReplacer = topTapesReplacer;
			_jackpotPanel = jackpotPanel;
		}

		public async Task DoWorkAsync(CancellationToken token)
		{
			// Awaited first so that the tape replacement, which writes into the free-spins engine,
			// runs after the switch. If the switch throws or is cancelled, the await rethrows and
			// the remaining steps are skipped.
			await _slotSwitcher.SwitchAsync(_switcherConfig.FreeSpinsEngineIndex, token);

			_topTapesReplacer.ReplaceTopTapesFreeSpins();
			_indicatorController.ShowIndicator(true);
			_jackpotPanel.EnableStaticPanel("Custom");
		}
	}
}
