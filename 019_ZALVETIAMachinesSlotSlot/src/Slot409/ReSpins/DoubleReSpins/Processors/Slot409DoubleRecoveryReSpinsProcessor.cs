/*
 * Restores the double re-spins presentation when the feature resumes in the middle, repeating much
 * of the begin processor's setup. It shows no start popup and does not widen the reels or run the
 * chest flow. The footer goes busy, the bowl is reset, the Start event is sent and the mode switch
 * is awaited before the jackpot panel, footer re-spin mode, empty icons and counter are set. The
 * UI state facade restores the current state between setting and showing the counter. The internal
 * processor's recovery path then re-sticks the icons.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Events;
using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins.Processors
{
    internal class Slot409DoubleRecoveryReSpinsProcessor : IRecoveryReSpinsProcessor
    {
        public string ReSpinsType { get; }

        private readonly Slot409DoubleRsInternalProcessor _doubleRsInternalProcessor;
        private readonly Slot409DoubleRsUiStateFacade _uiStateFacade;
        private readonly Slot409DoubleRsIconsSetter _iconsSetterBase;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly ISpinStopFooter _footer;
        private readonly Slot409BowlController _bowlController;
        private readonly Slot409DoubleReSpinsCounterController _reSpinsCounterController;
        private readonly IEventAggregator _eventAggregator;
        private readonly IActiveJackpotPanelController _jackpotPanel;

        public Slot409DoubleRecoveryReSpinsProcessor(string reSpinsType,
            Slot409DoubleRsInternalProcessor doubleRsInternalProcessor,
            Slot409DoubleRsUiStateFacade uiStateFacade,
            Slot409DoubleRsIconsSetter iconsSetter,
            Slot409SwitcherConfig switcherConfig,
            IMultiModeSlotSwitcher multiModeSlotSwitcher,
            ISpinStopFooter footer,
            Slot409BowlController bowlController,
            Slot409DoubleReSpinsCounterController reSpinsCounterController,
            IEventAggregator eventAggregator,
            IActiveJackpotPanelController jackpotPanel)
        {
            ReSpinsType = reSpinsType;
            _doubleRsInternalProcessor = doubleRsInternalProcessor;
            _uiStateFacade = uiStateFacade;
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
            //update UI to busy mode
            _footer.ToBusyStop();

            _bowlController.Default();
            // Sent without awaiting, before the mode switch begins.
            _ = _eventAggregator.SendMessageAsync<RespinEvents.Start>();
            // Unlike the begin path, the switch is awaited through SwitchAsync with the token. The
            // jackpot panel, footer mode and icons below are set only after it completes.
            await _multiModeSlotSwitcher.SwitchAsync(_switcherConfig.DoubleRespinSlotMode, token);
            _jackpotPanel.EnablePanel("DoubleReSpins");

            _footer.SetReSpinMode(true);

            // Empty icons are set after the mode switch and before the counter, in the same order
            // as the begin path.
            _iconsSetterBase.SetEmptyReSpinsIcons();

            _reSpinsCounterController.SetValue();
            // RecoveryCurrentState sits between SetValue and Show, so the counter is shown only
            // after the facade has restored the current state.
            _uiStateFacade.RecoveryCurrentState();
            _reSpinsCounterController.Show();

            // Ends with the internal processor's recovery branch. In free spins that branch also
            // rewrites the view reels before sticking icons.
            await _doubleRsInternalProcessor.RecoveryRsProcessAsync(token);
        }
    }
}
