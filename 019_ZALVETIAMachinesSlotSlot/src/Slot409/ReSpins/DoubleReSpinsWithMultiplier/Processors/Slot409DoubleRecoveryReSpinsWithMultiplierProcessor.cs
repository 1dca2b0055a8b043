/*
 * Restores the double re-spin state with multipliers when re-spins are recovered, without showing
 * the start popup. It switches the footer, bowl, slot mode and jackpot panel to the double re-spin
 * setup and sends the re-spin Start message. It then starts sticky icon setup in the background
 * while re-spin footer mode, empty icons, counter values and the UI facade's current state are
 * applied. Multiplier sticky icons are set up only after sticking finishes, and the counters are
 * shown last. Unlike the begin flow, it does not reset the win, revert mystery icons, extend the
 * view reels, reset the chest panel or run the chest glow process.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Slot.Events;
using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpinsWithMultiplier.Processors
{
	internal class Slot409DoubleRecoveryReSpinsWithMultiplierProcessor : IRecoveryReSpinsProcessor
	{
		private readonly Slot409StickyIconsMultiplierController _stickyIconsMultiplierController;
		private readonly Slot409DoubleRsUiStateFacade _uiStateFacade;
		private readonly ISlot409StickyIconsController _stickyIconsController;
		private readonly Slot409DoubleRsIconsSetter _iconsSetterBase;
		private readonly Slot409SwitcherConfig _switcherConfig;
		private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
		private readonly ISpinStopFooter _footer;
		private readonly Slot409BowlController _bowlController;
		private readonly Slot409DoubleReSpinsCounterController _reSpinsCounterController;
		private readonly IEventAggregator _eventAggregator;
		private readonly IActiveJackpotPanelController _jackpotPanel;

		public string ReSpinsType { get; }

		public Slot409DoubleRecoveryReSpinsWithMultiplierProcessor(
			string reSpinsType,
			Slot409StickyIconsMultiplierController stickyIconsMultiplierController,
			Slot409DoubleRsUiStateFacade uiStateFacade,
			ISlot409StickyIconsController stickyIconsController,
			Slot409DoubleRsIconsSetter iconsSetter,
			Slot409SwitcherConfig switcherConfig, 
			IMultiModeSlotSwitcher multiModeSlotSwitcher, 
			ISpinStopFooter footer, 
			Slot409BowlController bowlController, 
			Slot409DoubleReSpinsCounterController reSpinsCounterController, 
			IEventAggregator eventAggregator,
			IActiveJackpotPanelController jackpotPanel
		)
		{
			ReSpinsType = reSpinsType;
			_stickyIconsMultiplierController = stickyIconsMultiplierController;
			_uiStateFacade = uiStateFacade;
			_stickyIconsController = stickyIconsController;
			_iconsSetterBase = iconsSetter;
			_switcherConfig = switcherConfig;
			_multiModeSlotSwitcher = multiModeSlotSwitcher;
			_footer = footer;
			_bowlController = bowlController;
			_reSpinsCounterController = reSpinsCounterController;
			_eventAggregator = eventAggregator;
			_jackpotPanel = jackpotPanel;
		}

		public async Task ProcessAsync(CancellationToken token)
		{
			_footer.ToBusyStop();
			_bowlController.Default();
			// Not awaited, so the slot mode switch and later steps go ahead without waiting for
			// the Start message to be handled.
			_eventAggregator.SendMessageAsync<RespinEvents.Start>();
			_multiModeSlotSwitcher.Switch(_switcherConfig.DoubleRespinSlotMode);
			_jackpotPanel.EnablePanel("DoubleReSpins");
			// Started here and awaited below, so sticking overlaps the synchronous state restore.
			var stickTask = _stickyIconsController.StickAndSetUpIconsAsync(token);

			_footer.SetReSpinMode(true);
			_iconsSetterBase.SetEmptyReSpinsIcons();
			_reSpinsCounterController.SetValue();
			// Applied while the sticky icons are still being set up.
			_uiStateFacade.RecoveryCurrentState();

			await stickTask;
			await _stickyIconsMultiplierController.StickAndSetUpIconsAsync(token);
			// Counters are shown only after both icon steps finish. This is later than in the
			// begin flow, where they are shown before sticking completes.
			_reSpinsCounterController.Show();
		}
	}
}
