/*
 * Restores re-spin mode after recovery, without the scatter animation, intro or delays used when
 * re-spins begin normally. It puts the footer into busy-spin, enables the "ReSpins" jackpot panel,
 * updates the fake reels, shows the indicator and switches the slot to re-spin mode. It then
 * clears the reels, rebuilds sticky icons, sets the footer's re-spin mode and sends `Start`.
 * Nothing here catches exceptions, so a cancellation thrown by the switch or the icon processing
 * skips every later step.
 */
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Workers
{
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
    using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
    using ZALVETIA.Machines.Shared.Slot.FakeReels;
    using ZALVETIA.Machines.Slot.Events.RespinEvents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Background;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;
    using Evtero;
    using Slots.Common;

    public class Slot455ReSpinsRecoveryWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFakeReelsController _fakeReels;
        private readonly Slot455SwitcherConfig _switcherConfig;
        private readonly ISlot455StickyIconProcessor _iconProcessor;
        private readonly Slot455ReSpinReelStateController _reSpinReelStateController;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly IActiveJackpotPanelController _jackpotPanel;

        public Slot455ReSpinsRecoveryWorker(
            ISpinStopFooter footer,
            IMultiModeSlotSwitcher slotSwitcher,
            IEventAggregator eventAggregator,
            IFakeReelsController fakeReels,
            Slot455SwitcherConfig switcherConfig,
            Slot455ReSpinReelStateController reSpinReelStateController,
            ICustomReSpinsIndicatorController reSpinCounterController,
            Slot455BackgroundController backgroundController,
            IActiveJackpotPanelController jackpotPanel,
            ISlot455StickyIconProcessor iconProcessor)
        {
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _eventAggregator = eventAggregator;
            _fakeReels = fakeReels;
            _switcherConfig = switcherConfig;
            _reSpinReelStateController = reSpinReelStateController;
            _reSpinCounterController = reSpinCounterController;
            _jackpotPanel = jackpotPanel;
            _iconProcessor = iconProcessor;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // With an already-cancelled token, nothing is restored.
            if (token.IsCancellationRequested)
            {
                return;
            }

            _footer.ToBusySpin();
            _jackpotPanel.EnableStaticPanel("ReSpins");
            _fakeReels.UpdateFakeReels();
            // Passes `true`, whereas the begin-re-spins worker passes `false`.
            _reSpinCounterController.ShowIndicator(true);
            await _slotSwitcher.SwitchAsync(_switcherConfig.ReSpinMode, token);
            // Clears the reels after the switch and before sticky icons are processed, so the
            // reels are cleared before the icons are rebuilt.
            _reSpinReelStateController.ClearReels(true);
            // Passes `true`, whereas the begin-re-spins and after-stop workers pass `false`.
            await _iconProcessor.ProcessStickyIconsAsync(true, token);
            // Set after the icons are restored, whereas the begin-re-spins worker sets it before
            // switching.
            _footer.SetReSpinMode(true);
            // Sent last, once the reels and sticky icons are back in place.
            _eventAggregator.SendMessage<Start>();
        }
    }
}
