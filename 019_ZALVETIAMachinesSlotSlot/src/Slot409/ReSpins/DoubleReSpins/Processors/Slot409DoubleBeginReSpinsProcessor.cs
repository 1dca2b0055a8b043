/*
 * Starts the double re-spins feature: it shows the spin model's accumulated free-spin win, puts
 * the footer into busy mode, widens the current reels to the configured number of game fields,
 * sends the Start event and waits for the start popup. Only after the popup closes does it switch
 * the machine into the double re-spin slot mode and reset the jackpot panel, bowl, icons, panel
 * value and counter. It then hands over to Slot409DoubleRsInternalProcessor.BeginRsProcessAsync
 * and, once that completes, to the chest flow. The end and recovery processors in this feature
 * call the same internal processor type for their halves of the flow.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Events;
using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Mystery;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins.Processors
{
    internal class Slot409DoubleBeginReSpinsProcessor : IBeginReSpinsProcessor
    {
        public string ReSpinsType { get; }

        private readonly Slot409DoubleRsPanelController _rsPanelController;
        /// <summary>
        /// Number of game fields passed to ExtendGameFields when the view reels are widened.
        /// </summary>
        private readonly int _gameFieldCount;
        private readonly Slot409DoubleRsInternalProcessor _doubleRsInternalProcessor;
        private readonly Slot409DoubleReSpinsCounterController _doubleRsCounterController;
        private readonly ISlot409RsChestFlowProcessor _chestFlowProcessor;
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
        private readonly IFooterWinAmountController _winAmountController;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;

        public Slot409DoubleBeginReSpinsProcessor(string reSpinsType,
            int gameFieldCount,
            Slot409DoubleRsInternalProcessor doubleRsInternalProcessor,
            Slot409DoubleReSpinsCounterController doubleRsCounterController,
            ISlot409RsChestFlowProcessor chestFlowProcessor,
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
            IFooterWinAmountController winAmountController,
            IResponseProvider<Slot409MaasSpinModel> spinModel)
        {
            _gameFieldCount = gameFieldCount;
            _doubleRsInternalProcessor = doubleRsInternalProcessor;
            _doubleRsCounterController = doubleRsCounterController;
            _chestFlowProcessor = chestFlowProcessor;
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
            _winAmountController = winAmountController;
            _spinModel = spinModel;
            ReSpinsType = reSpinsType;
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            // Runs before anything else, so the footer shows the spin model's accumulated
            // free-spin win while the start popup is up.
            _winAmountController.SetAmount(_spinModel.Current.FreeSpinAccumulatedWin);
            // Undoes the mystery icon replacement on the game field before the reels are widened
            // and the popup is shown.
            _mysteryIconsReplacementController.RevertGameFieldReplacement();
            //update UI to busy mode
            _footer.ToBusyStop();
            // ExtendGameFields returns the widened reels and they are written back into the
            // current response, so anything that reads Current.ViewReels after this point sees
            // _gameFieldCount fields.
            _responseProvider.Current.ViewReels = _responseProvider.Current.ViewReels.ExtendGameFields(_gameFieldCount);
            // Sent without awaiting, so the popup is shown without waiting for the Start handlers
            // to finish.
            _ = _eventAggregator.SendMessageAsync<RespinEvents.Start>();
            // WithCancellation lets the wait end when the token is cancelled. Everything below,
            // including the mode switch, runs only after the popup completes.
            await _startPopupController.ShowPopupAsync(token).WithCancellation(token);
            _jackpotPanel.EnablePanel("DoubleReSpins");
            // The synchronous Switch is used here. The recovery processor awaits SwitchAsync with
            // the token instead.
            _multiModeSlotSwitcher.Switch(_switcherConfig.DoubleRespinSlotMode);
            _bowlController.Default();
            // Empty re-spin icons are set after the mode switch and before the footer enters
            // re-spin mode.
            _rsIconsSetter.SetEmptyReSpinsIcons();

            _footer.SetReSpinMode(true);
            // The panel value is reset and the counter value set before Show, so the counter is
            // never shown before SetValue has run.
            _rsPanelController.ResetValue();
            _doubleRsCounterController.SetValue();
            _doubleRsCounterController.Show();
            //update UI to busy mode
            _footer.ToBusyStop();

            // The internal processor sticks the icons (the giant set while free spins are active)
            // before the chest flow begins. The two calls are awaited one after the other.
            await _doubleRsInternalProcessor.BeginRsProcessAsync(token);
            await _chestFlowProcessor.BeginRsProcessAsync(token);
        }
    }
}
