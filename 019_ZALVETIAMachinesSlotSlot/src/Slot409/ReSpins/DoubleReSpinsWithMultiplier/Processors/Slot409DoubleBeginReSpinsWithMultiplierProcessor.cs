/*
 * Starts double re-spins with multipliers by running one fixed sequence against many controllers.
 * It clears the shown win, reverts mystery icon replacement, extends the current response's view
 * reels to the configured game field count, then waits for the start popup. After the popup,
 * sticky icon setup runs in the background while the jackpot panel, slot mode, bowl, empty re-spin
 * icons, footer mode, chest panel and counters switch to the double re-spin state. Only once
 * sticking has finished does it start the chest glow process and then the multiplier sticky icons,
 * so each later step sees the earlier ones complete.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Slot.Events;
using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Mystery;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpinsWithMultiplier.Processors
{
	internal class Slot409DoubleBeginReSpinsWithMultiplierProcessor : IBeginReSpinsProcessor
	{
		private readonly Slot409DoubleRsPanelController _rsPanelController;
		/// <summary>
		/// Number of game fields the view reels are extended to at the start.
		/// </summary>
		private readonly int _gameFieldCount;
		private readonly Slot409DoubleReSpinsCounterController _doubleRsCounterController;
		private readonly ISlot409RsChestFlowProcessor _chestGlowProcessor;
		private readonly ISlot409StickyIconsController _iconsController;
		private readonly IEventAggregator _eventAggregator;
		private readonly Slot409MysteryIconsReplacementController _mysteryIconsReplacementController;
		private readonly ISpinStopFooter _footer;
		private readonly IReSpinsStartPopupController _startPopupController;
		private readonly Slot409DoubleRsIconsSetter _rsIconsSetter;
		private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
		private readonly IActiveJackpotPanelController _jackpotPanel;
		private readonly Slot409SwitcherConfig _switcherConfig;
		private readonly IResponseProvider<SpinResponse> _responseProvider;
		private readonly Slot409BowlController _bowlController;
		private readonly Slot409StickyIconsMultiplierController _stickyIconsMultiplierController;

		public string ReSpinsType { get; }

		public Slot409DoubleBeginReSpinsWithMultiplierProcessor(
			string reSpinsType,
			int gameFieldCount,
			Slot409DoubleReSpinsCounterController doubleRsCounterController,
			ISlot409RsChestFlowProcessor chestGlowProcessor,
			ISlot409StickyIconsController iconsController,
			IEventAggregator eventAggregator,
			Slot409MysteryIconsReplacementController mysteryIconsReplacementController,
			ISpinStopFooter footer,
			IReSpinsStartPopupController startPopupController,
			Slot409DoubleRsIconsSetter rsIconsSetter,
			IMultiModeSlotSwitcher multiModeSlotSwitcher,
			IActiveJackpotPanelController jackpotPanel,
			Slot409SwitcherConfig switcherConfig,
			IResponseProvider<SpinResponse> responseProvider,
			Slot409DoubleRsPanelController rsPanelController, 
			Slot409BowlController bowlController,
			Slot409StickyIconsMultiplierController stickyIconsMultiplierController
		)
		{
			_gameFieldCount = gameFieldCount;
			_doubleRsCounterController = doubleRsCounterController;
			_chestGlowProcessor = chestGlowProcessor;
			_iconsController = iconsController;
			_eventAggregator = eventAggregator;
			_mysteryIconsReplacementController = mysteryIconsReplacementController;
			_footer = footer;
			_startPopupController = startPopupController;
			_rsIconsSetter = rsIconsSetter;
			_multiModeSlotSwitcher = multiModeSlotSwitcher;
			_jackpotPanel = jackpotPanel;
			_switcherConfig = switcherConfig;
			_responseProvider = responseProvider;
			_rsPanelController = rsPanelController;
			_bowlController = bowlController;
			_stickyIconsMultiplierController = stickyIconsMultiplierController;
			ReSpinsType = reSpinsType;
		}

		public async Task ProcessAsync(CancellationToken token)
		{
			// Announces a win of zero before any re-spin setup begins.
			_eventAggregator.SendMessage(new SlotEvents.Win(0L, 0d));
			_mysteryIconsReplacementController.RevertGameFieldReplacement();
			_footer.ToBusyStop();
			// Replaces ViewReels on the shared current response, so every later reader of that
			// response sees the extended fields rather than the original ones.
			_responseProvider.Current.ViewReels = _responseProvider.Current.ViewReels.ExtendGameFields(_gameFieldCount);
			// The returned value is not awaited, so the popup starts without waiting for the Start
			// message to be handled.
			_eventAggregator.SendMessageAsync<RespinEvents.Start>();
			// The wait for the popup is tied to token through WithCancellation.
			await _startPopupController.ShowPopupAsync(token).WithCancellation(token);
			// Started but not awaited here, so icon sticking runs while the UI steps below switch
			// modes; it is awaited further down.
			var stickTask = _iconsController.StickAndSetUpIconsAsync(token);
			_jackpotPanel.EnablePanel("DoubleReSpins");
			_multiModeSlotSwitcher.Switch(_switcherConfig.DoubleRespinSlotMode);
			_bowlController.Default();
			_rsIconsSetter.SetEmptyReSpinsIcons();
			_footer.SetReSpinMode(true);
			// Panel values are reset before the counters are filled with the current re-spin
			// counts.
			_rsPanelController.ResetValue();
			_doubleRsCounterController.SetValue();
			_doubleRsCounterController.Show();

			// Everything after this point waits for the icon sticking started above.
			await stickTask;
			// The footer is set to busy stop a second time, after SetReSpinMode and the sticking
			// have run.
			_footer.ToBusyStop();
			await _chestGlowProcessor.BeginRsProcessAsync(token);

			// Multiplier icons are set up only after the chest glow begin process finishes.
			await _stickyIconsMultiplierController.StickAndSetUpIconsAsync(token);
		}
	}
}
