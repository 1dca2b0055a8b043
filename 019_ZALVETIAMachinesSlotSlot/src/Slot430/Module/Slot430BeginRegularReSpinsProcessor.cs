/*
 * Begins regular re-spins from a spin answer read as 409's model, in one fixed sequence. The
 * footer's win is set to the free spins' accumulated win, the mystery replacement is reverted, the
 * Start message goes out and the start popup is awaited. Only after the popup's wait ends are the
 * jackpot panel, slot mode, bowl, re-spin icons, re-spins panel and counter switched over. The
 * internal processor takes over last. The footer stays in a busy state the whole time, moving from
 * stop to spin to stop, with re-spin mode set while it is in spin.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Mystery;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot430.Module
{
    /// <summary>
    /// Slot430's regular re-spins begun by a spin (its re-spins module hands it only
    /// its kind; as 409's regular begin): the footer shows the free spins' win so far, the mystery icons' replacement reverted, the start popup, then the re-spins'
    /// grid, jackpot panel, bowl, counter and panel, and the spin's sticky icons stuck. 409's chests' flow is not handed
    /// to it, so it plays none.
    /// </summary>
    internal class Slot430BeginRegularReSpinsProcessor : IBeginReSpinsProcessor
    {
        private readonly IFooterWinAmountController _winAmountController;
        private readonly Slot409RegularRsInternalProcessor _regularRsInternalProcessor;
        /// <summary>
        /// Read twice, both times from the current answer: for the free spins' accumulated win and
        /// for the re-spin count.
        /// </summary>
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly Slot409ReSpinsCounter _spinsCounter;
        private readonly Slot409ReSpinsPanelController _reSpinsPanelController;
        private readonly Slot409BowlController _bowlController;
        /// <summary>
        /// Supplies only the slot mode passed to the switcher for the re-spins.
        /// </summary>
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly Slot409RegularRsIconSetter _iconsSetter;
        private readonly IEventAggregator _eventAggregator;
        private readonly IReSpinsStartPopupController _startPopupController;
        private readonly ISpinStopFooter _footer;
        private readonly IActiveJackpotPanelController _jackpotPanel;
        private readonly Slot409MysteryIconsReplacementController _mysteryIconsReplacementController;

        /// <summary>
        /// Set once from the constructor's first argument and never changed here.
        /// </summary>
        public string ReSpinsType { get; }

        public Slot430BeginRegularReSpinsProcessor(string reSpinsType,
            IFooterWinAmountController winAmountController,
            Slot409RegularRsInternalProcessor regularRsInternalProcessor,
            IResponseProvider<Slot409MaasSpinModel> spinModel,
            Slot409ReSpinsCounter spinsCounter,
            Slot409ReSpinsPanelController reSpinsPanelController,
            Slot409BowlController bowlController,
            Slot409SwitcherConfig switcherConfig,
            IMultiModeSlotSwitcher multiModeSlotSwitcher,
            Slot409RegularRsIconSetter iconsSetter,
            IEventAggregator eventAggregator,
            IReSpinsStartPopupController startPopupController,
            ISpinStopFooter footer,
            IActiveJackpotPanelController jackpotPanel,
            Slot409MysteryIconsReplacementController mysteryIconsReplacementController)
        {
            ReSpinsType = reSpinsType;
            _winAmountController = winAmountController;
            _regularRsInternalProcessor = regularRsInternalProcessor;
            _spinModel = spinModel;
            _spinsCounter = spinsCounter;
            _reSpinsPanelController = reSpinsPanelController;
            _bowlController = bowlController;
            _switcherConfig = switcherConfig;
            _multiModeSlotSwitcher = multiModeSlotSwitcher;
            _iconsSetter = iconsSetter;
            _eventAggregator = eventAggregator;
            _startPopupController = startPopupController;
            _footer = footer;
            _jackpotPanel = jackpotPanel;
            _mysteryIconsReplacementController = mysteryIconsReplacementController;
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            // SetAmount replaces what the footer showed with this total, rather than adding to it,
            // so the re-spins start from the free spins' win so far.
            _winAmountController.SetAmount(_spinModel.Current.FreeSpinAccumulatedWin);
            _mysteryIconsReplacementController.RevertGameFieldReplacement();
            // First of three footer state changes. Busy stop holds while the popup shows.
            _footer.ToBusyStop();
            // This task is not awaited, so the popup is requested without waiting for the Start
            // message's handlers.
            _eventAggregator.SendMessageAsync<Start>();
            // The token goes both to the popup and to the wait on it. Nothing below runs until
            // that wait ends.
            await _startPopupController.ShowPopupAsync(token).WithCancellation(token);
            // "ReSpins" is the panel key enabled for the re-spins.
            _jackpotPanel.EnablePanel("ReSpins");
            // The slot mode switches only after the popup, so the popup is shown over the field as
            // it was.
            _multiModeSlotSwitcher.Switch(_switcherConfig.RespinSlotMode);
            _bowlController.Default();
            // The footer moves to busy spin while re-spin mode is turned on, then returns to busy
            // stop once the panels are set up.
            _footer.ToBusySpin();
            _footer.SetReSpinMode(true);
            // The grid's re-spin icons are set empty before the re-spins panel and counter appear.
            _iconsSetter.SetEmptyReSpinsIcons();
            // The value is reset before the panel is shown, so no earlier re-spins' value appears.
            _reSpinsPanelController.ResetValue();
            _reSpinsPanelController.Show();
            // The counter's text comes from the answer's ReSpinCount and is set before the counter
            // is shown.
            _spinsCounter.SetText(_spinModel.Current.ReSpinCount);
            _spinsCounter.Show();
            _footer.ToBusyStop();
            // Awaited last, so the internal processor starts only once the footer, panels and grid
            // are in re-spin form.
            await _regularRsInternalProcessor.BeginRsProcessAsync(token);
        }
    }
}
