/*
 * Worker that ends free spins. It reports the accumulated free-spins win from the current response
 * as a Win message. It then switches back to the regular reel engine, enables the Default jackpot
 * panel and restores base-game icons. The win is read and sent before the switch, so it comes from
 * the response that closed the free spins.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Icons;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.FreeSpins.Workers
{
	public class Slot414FreeSpinsEndWorker : IWorker
	{
		private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;

		private readonly IEventAggregator _eventAggregator;

		private readonly IGameSession _gameSession;

		private readonly IMultiModeSlotSwitcher _slotSwitcher;

		private readonly Slot414SwitcherConfig _switcherConfig;

		private readonly ISlot414IconsReplacer _iconsReplacer;

		private readonly IActiveJackpotPanelController _jackpotPanel;

		public Slot414FreeSpinsEndWorker(
			IEventAggregator eventAggregator,
			IResponseProvider<Slot367MaasSpinModel> responseProvider,
			IGameSession gameSession,
			IMultiModeSlotSwitcher slotSwitcher,
			Slot414SwitcherConfig switcherConfig,
			ISlot414IconsReplacer iconsReplacer,
			IActiveJackpotPanelController jackpotPanel)
		{
			_eventAggregator = eventAggregator;
			_responseProvider = responseProvider;
			_gameSession = gameSession;
			_slotSwitcher = slotSwitcher;
			_switcherConfig = switcherConfig;
			_iconsReplacer = iconsReplacer;
			_jackpotPanel = jackpotPanel;
		}

		public async Task DoWorkAsync(CancellationToken token)
		{
			// The same value fills both Win arguments. For example, an accumulated 2500 gives
			// Win(2500, 2500).
			long freeSpinsWin = _responseProvider.Current.FreeSpinAccumulatedWin;

			_eventAggregator.SendMessage(new Win(freeSpinsWin, freeSpinsWin));
			// This call is awaited, so the panel and icon changes that follow run after the
			// switch has completed.
			await _slotSwitcher.SwitchAsync(_switcherConfig.RegularEngineIndex, token);

			_jackpotPanel.EnableStaticPanel("Default");
			// Runs last, after the regular engine has been switched to, so the base icons go onto
			// that engine's reels.
			_iconsReplacer.SetBaseGameIcons();
		}
	}
}
