/*
 * Restores a re-spins round with multipliers from the start-game model, without a start popup.
 * ProcessAsync switches to the re-spin slot mode, enables the ReSpins jackpot panel, and restores
 * the footer win and the re-spin panel. It then awaits the internal recovery of the sticky icons,
 * followed by the multiplier sticky icons, before filling and showing the re-spin counter. Unlike
 * the begin processors, it runs no chest flow step and never puts the footer into busy-spin.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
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
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularRsWithMultiplier.Processors
{
    internal class Slot409RegularRecoveryReSpinsWithMultiplierProcessor : IRecoveryReSpinsProcessor
    {
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
        private readonly Slot409ReSpinsCounter _spinsCounter;
        private readonly Slot409ReSpinsPanelController _reSpinsPanelController;
        private readonly Slot409RegularRsInternalProcessor _regularRsInternalProcessor;
        private readonly Slot409StickyIconsMultiplierController _stickyIconsMultiplierController;
        private readonly Slot409RegularRsIconSetter _iconsSetterBase;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly ISpinStopFooter _footer;
        private readonly Slot409BowlController _bowlController;
        private readonly FooterWinAmountController _winAmountController;
        private readonly IEventAggregator _eventAggregator;
        private readonly IActiveJackpotPanelController _jackpotPanel;

        /// <summary>
        /// Holds the value given to the constructor and exposes it through
        /// IRecoveryReSpinsProcessor.
        /// </summary>
        public string ReSpinsType { get; }

        /// <summary>
        /// Stores dependencies as given, with no checks.
        /// </summary>
        public Slot409RegularRecoveryReSpinsWithMultiplierProcessor(string reSpinsType,
            Slot409RegularRsInternalProcessor regularRsInternalProcessor,
            Slot409StickyIconsMultiplierController stickyIconsMultiplierController,
            Slot409RegularRsIconSetter iconsSetter,
            IResponseProvider<Slot409MaasStartGameModel> startModel,
            Slot409ReSpinsCounter spinsCounter,
            Slot409ReSpinsPanelController reSpinsPanelController,
            Slot409SwitcherConfig switcherConfig,
            IMultiModeSlotSwitcher multiModeSlotSwitcher,
            ISpinStopFooter footer, Slot409BowlController bowlController,
            FooterWinAmountController winAmountController,
            IEventAggregator eventAggregator,
            IActiveJackpotPanelController jackpotPanel)
        {
            ReSpinsType = reSpinsType;
            _regularRsInternalProcessor = regularRsInternalProcessor;
            _stickyIconsMultiplierController = stickyIconsMultiplierController;
            _iconsSetterBase = iconsSetter;
            _startModel = startModel;
            _spinsCounter = spinsCounter;
            _reSpinsPanelController = reSpinsPanelController;
            _switcherConfig = switcherConfig;
            _multiModeSlotSwitcher = multiModeSlotSwitcher;
            _footer = footer;
            _bowlController = bowlController;
            _winAmountController = winAmountController;
            _eventAggregator = eventAggregator;
            _jackpotPanel = jackpotPanel;
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            // The footer goes to busy-stop at once and stays there for the whole method.
            _footer.ToBusyStop();
            _bowlController.Default();
            _eventAggregator.SendMessageAsync<Start>();
            _multiModeSlotSwitcher.Switch(_switcherConfig.RespinSlotMode);
            _jackpotPanel.EnablePanel("ReSpins");
            // The footer win comes from ReSpinsFreeSpinsWinAmount of the start-game model and is
            // applied with UpdateAmount, not the SetAmount used at begin.
            _winAmountController.UpdateAmount(_startModel.Current.ReSpinsFreeSpinsWinAmount);
            _footer.SetReSpinMode(true);
            // Uses SetValue rather than the ResetValue of the begin processors, before the panel
            // is shown.
            _reSpinsPanelController.SetValue();
            _reSpinsPanelController.Show();
            _iconsSetterBase.SetEmptyReSpinsIcons();
            // Sticky icons are restored through the internal recovery path first, then the
            // multiplier icons are set on top.
            await _regularRsInternalProcessor.RecoveryRsProcessAsync(token);
            await _stickyIconsMultiplierController.StickAndSetUpIconsAsync(token);
            // The counter is filled from the start-game ReSpinCount only after both icon steps
            // have finished.
            _spinsCounter.SetText(_startModel.Current.ReSpinCount);
            _spinsCounter.Show();
        }
    }
}
