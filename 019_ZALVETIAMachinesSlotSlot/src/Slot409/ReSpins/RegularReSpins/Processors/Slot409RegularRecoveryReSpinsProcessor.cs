/*
 * Rebuilds the regular re-spins screen from the start-game response, then hands over to the
 * internal processor's recovery step. It first puts the footer in busy-stop state, resets the bowl
 * and sends a Start message. It then awaits the switch to the re-spins slot mode. Only after that
 * does it enable the "ReSpins" jackpot panel and fill in the win amount, footer mode, chest panel,
 * empty icons and counter. Every value read here comes from the start-game response, never from a
 * spin response.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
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
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors
{
    internal class Slot409RegularRecoveryReSpinsProcessor : IRecoveryReSpinsProcessor
    {
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
        private readonly Slot409ReSpinsCounter _spinsCounter;
        private readonly Slot409ReSpinsPanelController _reSpinsPanelController;
        private readonly Slot409RegularRsInternalProcessor _regularRsInternalProcessor;
        private readonly Slot409RegularRsIconSetter _iconsSetterBase;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly ISpinStopFooter _footer;
        private readonly Slot409BowlController _bowlController;
        private readonly FooterWinAmountController _winAmountController;
        private readonly IEventAggregator _eventAggregator;
        private readonly IActiveJackpotPanelController _jackpotPanel;

        public string ReSpinsType { get; }

        public Slot409RegularRecoveryReSpinsProcessor(string reSpinsType, 
            Slot409RegularRsInternalProcessor regularRsInternalProcessor, 
            Slot409RegularRsIconSetter iconsSetter,
            IResponseProvider<Slot409MaasStartGameModel> startModel,
            Slot409ReSpinsCounter spinsCounter,
            Slot409ReSpinsPanelController reSpinsPanelController,
            Slot409SwitcherConfig switcherConfig,
            IMultiModeSlotSwitcher multiModeSlotSwitcher,
            ISpinStopFooter footer,
            Slot409BowlController bowlController,
            FooterWinAmountController winAmountController,
            IEventAggregator eventAggregator,
            IActiveJackpotPanelController jackpotPanel)
        {
            ReSpinsType = reSpinsType;
            _regularRsInternalProcessor = regularRsInternalProcessor;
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
            _footer.ToBusyStop();
            _bowlController.Default();

            // The Start message is sent without awaiting the returned task before moving on to the
            // slot switch.
            _eventAggregator.SendMessageAsync<Start>();
            
            // switch to rs slot
            await _multiModeSlotSwitcher.SwitchAsync(_switcherConfig.RespinSlotMode, token)
                .WithCancellation(token);
            
            // Everything from here on runs only after the slot switch task completes; if the
            // switch throws, none of it runs.
            _jackpotPanel.EnablePanel("ReSpins");
            
            // The win amount shown is the start-game response's ReSpinsFreeSpinsWinAmount.
            _winAmountController.UpdateAmount(_startModel.Current.ReSpinsFreeSpinsWinAmount);
            
            _footer.SetReSpinMode(true);
            // Chest rewards are written before the panel is shown, so it appears with its values
            // already in place.
            _reSpinsPanelController.SetValue();
            _reSpinsPanelController.Show();
            _iconsSetterBase.SetEmptyReSpinsIcons();
            // Unlike the pre-processor, which shows ReSpinCount minus one, the full ReSpinCount
            // from the start-game response is shown here.
            _spinsCounter.SetText(_startModel.Current.ReSpinCount);
            _spinsCounter.Show();
            
            // Hands over to the internal processor only after the counter is visible and the empty
            // icons are set.
            await _regularRsInternalProcessor.RecoveryRsProcessAsync(token);
        }
    }
}
