/*
 * Starts a re-spins round with multipliers. ProcessAsync runs the same steps as the regular begin
 * processor: it resets the footer win and the game field, shows the start popup, switches the mode
 * and sets up the re-spin panel. It then awaits Slot409RegularRsInternalProcessor and the chest
 * flow processor in turn. Only after both have finished does it await
 * Slot409StickyIconsMultiplierController to set up the multiplier sticky icons, so these come on
 * top of the sticky icons and the finished chest flow. The class holds only its injected
 * collaborators and ReSpinsType.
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
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Mystery;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularRsWithMultiplier.Processors
{
    internal class Slot409RegularBeginReSpinsWithMultiplierProcessor : IBeginReSpinsProcessor
    {
        private readonly Slot409MysteryIconsReplacementController _mysteryIconsReplacementController;
        private readonly Slot409RegularRsInternalProcessor _regularRsInternalProcessor;
        private readonly ISlot409RsChestFlowProcessor _chestFlowProcessor;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly Slot409ReSpinsCounter _spinsCounter;
        private readonly Slot409ReSpinsPanelController _reSpinsPanelController;
        private readonly Slot409BowlController _bowlController;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly Slot409RegularRsIconSetter _iconsSetterBase;
        private readonly IEventAggregator _eventAggregator;
        private readonly IReSpinsStartPopupController _startPopupController;
        private readonly ISpinStopFooter _footer;
        private readonly IActiveJackpotPanelController _jackpotPanel;
        private readonly Slot409StickyIconsMultiplierController _stickyIconsMultiplierController;
        private readonly IFooterWinAmountController _winAmountController;

        /// <summary>
        /// Holds the value given to the constructor and exposes it through IBeginReSpinsProcessor.
        /// </summary>
        public string ReSpinsType { get; }

        /// <summary>
        /// Stores dependencies as given; unlike the regular begin processor, the win amount
        /// controller is the last parameter.
        /// </summary>
        public Slot409RegularBeginReSpinsWithMultiplierProcessor(string reSpinsType,
            Slot409RegularRsInternalProcessor regularRsInternalProcessor,
            ISlot409RsChestFlowProcessor chestFlowProcessor,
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
            Slot409MysteryIconsReplacementController mysteryIconsReplacementController,
            IActiveJackpotPanelController jackpotPanel,
            Slot409StickyIconsMultiplierController stickyIconsMultiplierController,
            IFooterWinAmountController winAmountController)
        {
            ReSpinsType = reSpinsType;
            _regularRsInternalProcessor = regularRsInternalProcessor;
            _chestFlowProcessor = chestFlowProcessor;
            _spinModel = spinModel;
            _spinsCounter = spinsCounter;
            _reSpinsPanelController = reSpinsPanelController;
            _bowlController = bowlController;
            _switcherConfig = switcherConfig;
            _multiModeSlotSwitcher = multiModeSlotSwitcher;
            _iconsSetterBase = iconsSetter;
            _eventAggregator = eventAggregator;
            _startPopupController = startPopupController;
            _footer = footer;
            _mysteryIconsReplacementController = mysteryIconsReplacementController;
            _jackpotPanel = jackpotPanel;
            _stickyIconsMultiplierController = stickyIconsMultiplierController;
            _winAmountController = winAmountController;
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            // Seeds the footer win with FreeSpinAccumulatedWin of the current spin.
            _winAmountController.SetAmount(_spinModel.Current.FreeSpinAccumulatedWin);
            // The mystery replacement is undone before the Start message and the popup.
            _mysteryIconsReplacementController.RevertGameFieldReplacement();
            _footer.ToBusyStop();
            _eventAggregator.SendMessageAsync<Start>();
            // The popup is awaited, and the mode switch and layout steps below run only after it
            // completes.
            await _startPopupController.ShowPopupAsync(token).WithCancellation(token);
            _jackpotPanel.EnablePanel("ReSpins");
            // Switches into the re-spin slot mode, then puts the bowl in its default state.
            _multiModeSlotSwitcher.Switch(_switcherConfig.RespinSlotMode);
            _bowlController.Default();
            // The footer is busy-spin while the panel, icons and counter are set, and goes back to
            // busy-stop before the sticky and chest flows.
            _footer.ToBusySpin();
            _footer.SetReSpinMode(true);
            // Icons are emptied and the panel value reset before the panel is shown.
            _iconsSetterBase.SetEmptyReSpinsIcons();
            _reSpinsPanelController.ResetValue();
            _reSpinsPanelController.Show();
            // The counter shows ReSpinCount from the spin model.
            _spinsCounter.SetText(_spinModel.Current.ReSpinCount);
            _spinsCounter.Show();
            _footer.ToBusyStop();
            // The order is sticky icons, then chest flow, then multipliers; each await completes
            // before the next step starts.
            await _regularRsInternalProcessor.BeginRsProcessAsync(token);
            await _chestFlowProcessor.BeginRsProcessAsync(token);
            // Multiplier sticky icons are set up last; the matching end processor removes them
            // with RemoveAll.
            await _stickyIconsMultiplierController.StickAndSetUpIconsAsync(token);
        }
    }
}
