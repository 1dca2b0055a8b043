/*
 * Starts a regular re-spins round. ProcessAsync first resets the win display and the game field
 * and shows the start popup. After that it switches the machine into the re-spin slot mode and
 * prepares the re-spin panel, counter and icons. It then hands over to
 * Slot409RegularRsInternalProcessor and then to the chest flow processor, awaiting each in turn,
 * so sticky icons are set up before the chest flow begins. Spin data is read from the current
 * Slot409MaasSpinModel, and the class keeps no state of its own beyond the injected collaborators
 * and ReSpinsType.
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
using ZALVETIA.Machines.Slot.Slot.Slot409.Mystery;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors
{
    internal class Slot409RegularBeginReSpinsProcessor : IBeginReSpinsProcessor
    {
        private readonly Slot409MysteryIconsReplacementController _mysteryIconsReplacementController;
        private readonly IFooterWinAmountController _winAmountController;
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

        /// <summary>
        /// Holds the value passed to the constructor, unchanged, and exposes it through
        /// IBeginReSpinsProcessor.
        /// </summary>
        public string ReSpinsType { get; }

        /// <summary>
        /// Stores every dependency as given, with no checks; the iconsSetter argument is kept in
        /// _iconsSetterBase.
        /// </summary>
        public Slot409RegularBeginReSpinsProcessor(string reSpinsType,
            IFooterWinAmountController winAmountController,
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
            IActiveJackpotPanelController jackpotPanel)
        {
            ReSpinsType = reSpinsType;
            _winAmountController = winAmountController;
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
        }

        /// <summary>
        /// Steps run strictly in order. Everything up to the start popup happens while the previous
        /// mode is still shown; the mode switch and the panel setup happen only after the popup has
        /// finished.
        /// </summary>
        public async Task ProcessAsync(CancellationToken token)
        {
            // Seeds the footer win with FreeSpinAccumulatedWin from the current spin model before
            // anything else changes on screen.
            _winAmountController.SetAmount(_spinModel.Current.FreeSpinAccumulatedWin);
            // The mystery replacement on the game field is reverted before the popup and before
            // the switch to the re-spin mode.
            _mysteryIconsReplacementController.RevertGameFieldReplacement();
            // The footer goes to busy-stop for the popup, to busy-spin while the re-spin layout is
            // built, and back to busy-stop before the sticky icon and chest flows.
            _footer.ToBusyStop();
            _eventAggregator.SendMessageAsync<Start>();
            // The popup is awaited with the token; if this await ends by cancellation, none of the
            // later steps run.
            await _startPopupController.ShowPopupAsync(token).WithCancellation(token);
            _jackpotPanel.EnablePanel("ReSpins");
            _multiModeSlotSwitcher.Switch(_switcherConfig.RespinSlotMode);
            _bowlController.Default();
            _footer.ToBusySpin();
            _footer.SetReSpinMode(true);
            // Icons are emptied and the panel value is reset before the panel is shown, so the
            // panel appears with reset values.
            _iconsSetterBase.SetEmptyReSpinsIcons();
            _reSpinsPanelController.ResetValue();
            _reSpinsPanelController.Show();
            // The counter text comes from ReSpinCount of the current spin model.
            _spinsCounter.SetText(_spinModel.Current.ReSpinCount);
            _spinsCounter.Show();
            _footer.ToBusyStop();
            // The internal processor sets up sticky icons (giant ones when free spins are active)
            // and finishes before the chest flow starts.
            await _regularRsInternalProcessor.BeginRsProcessAsync(token);
            await _chestFlowProcessor.BeginRsProcessAsync(token);
        }
    }
}
