/*
 * Worker that restores free-spins visuals after recovery. It awaits the switch to the free-spins
 * engine and refills that engine's top row with high icons. It then initializes pot states, shows
 * the custom indicator and enables the Custom jackpot panel. The order matches the
 * begin-free-spins worker, with pot state setup added between the tape replacement and the
 * indicator.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Icons;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.FreeSpins.Workers
{
	public class Slot414FreeSpinsRecoveryWorker : IWorker
	{
		private readonly ISlot414PotController _potController;

		private readonly IMultiModeSlotSwitcher _slotSwitcher;

		private readonly Slot414SwitcherConfig _switcherConfig;

		private readonly ICustomFreeSpinsIndicatorController _indicatorController;

		private readonly ISlot414TopTapesReplacer _topTapesReplacer;

		private readonly IActiveJackpotPanelController _jackpotPanel;

		public Slot414FreeSpinsRecoveryWorker(
			ISlot414PotController potController,
			IMultiModeSlotSwitcher slotSwitcher,
			Slot414SwitcherConfig switcherConfig,
			ICustomFreeSpinsIndicatorController indicatorController,
			ISlot414TopTapesReplacer topTapesReplacer,
			IActiveJackpotPanelController jackpotPanel)
		{
			_potController = potController;
			_slotSwitcher = slotSwitcher;
			_switcherConfig = switcherConfig;
			_indicatorController = indicatorController;
			_topTapesReplacer = topTapesReplacer;
			_jackpotPanel = jackpotPanel;
		}

		public async Task DoWorkAsync(CancellationToken token)
		{
			// Awaited before any view change, so every later step acts after the engine switch. A
			// thrown or cancelled switch skips them all.
			await _slotSwitcher.SwitchAsync(_switcherConfig.FreeSpinsEngineIndex, token);

			_topTapesReplacer.ReplaceTopTapesFreeSpins();

			_potController.InitializeStates();
			_indicatorController.ShowIndicator(true);
			_jackpotPanel.EnableStaticPanel("Custom");
		}
	}
}
