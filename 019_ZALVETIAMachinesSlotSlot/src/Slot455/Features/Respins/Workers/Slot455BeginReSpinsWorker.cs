/*
 * Starts re-spins. It first plays the scatter win animation, then runs the intro in parallel with
 * a delayed switch into re-spin mode, and waits once more. The switch puts the footer into re-spin
 * mode, clears its win, updates the fake reels, sets the indicator, enables the "ReSpins" jackpot
 * panel, switches the slot, processes sticky icons and finally sends `Start`. Cancellation ends
 * the work quietly at whatever step it reaches.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Workers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
    using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
    using ZALVETIA.Machines.Shared.Slot.FakeReels;
    using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
    using ZALVETIA.Machines.Slot.Events.RespinEvents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;
    using Evtero;
    using Slots.Common;

    public class Slot455BeginReSpinsWorker : IWorker
    {
        /// <summary>
        /// Wait before the mode switch, in `GameTimer.Wait` units. It runs while the intro plays,
        /// so the switch happens alongside the intro.
        /// </summary>
        private const int Delay = 1200;
        /// <summary>
        /// Extra wait once both the intro and the mode switch have finished.
        /// </summary>
        private const int IntroDelay = 1000;
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly IFakeReelsController _fakeReels;
        private readonly Slot455SwitcherConfig _switcherConfig;
        private readonly Slot455ScatterAnimationController _winAnimationController;
        private readonly ISlot455StickyIconProcessor _iconProcessor;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly Slot455ReSpinsIntroController _introController;
        private readonly IActiveJackpotPanelController _jackpotPanel;

        public Slot455BeginReSpinsWorker(
            ISpinStopFooter footer,
            IMultiModeSlotSwitcher slotSwitcher,
            IFakeReelsController fakeReels,
            Slot455SwitcherConfig switcherConfig,
            IEventAggregator eventAggregator,
            ICustomReSpinsIndicatorController reSpinCounterController, 
            IActiveJackpotPanelController jackpotPanel,
            Slot455ReSpinsIntroController introController,
            ISlot455StickyIconProcessor iconProcessor,
            Slot455ScatterAnimationController winAnimationController)
        {
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _fakeReels = fakeReels;
            _switcherConfig = switcherConfig;
            _eventAggregator = eventAggregator;
            _reSpinCounterController = reSpinCounterController;
            _jackpotPanel = jackpotPanel;
            _introController = introController;
            _iconProcessor = iconProcessor;
            _winAnimationController = winAnimationController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // With an already-cancelled token, nothing plays and the slot stays in its current
            // mode.
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Only `OperationCanceledException` is swallowed, and any other exception reaches the
            // caller.
            try
            {
                // The scatter animation finishes before the intro and the switch begin.
                await _winAnimationController.PlayScatterAnimationAsync(token);
                // `WhenAll` completes only when both the intro and the delayed switch have ended.
                await Task.WhenAll(_introController.ShowIntroAsync(token), this.InitializeWithDelayAsync(token));
                await GameTimer.Wait(IntroDelay, token: token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task InitializeWithDelayAsync(CancellationToken token)
        {
            await GameTimer.Wait(Delay, token: token);
            _footer.SetReSpinMode(true);
            _footer.ResetWin();
            _fakeReels.UpdateFakeReels();
            // Passes `false`, whereas the recovery worker passes `true`.
            _reSpinCounterController.ShowIndicator(false);
            // Uses the same panel name, "ReSpins", as the recovery worker.
            _jackpotPanel.EnableStaticPanel("ReSpins");
            // The slot must be in re-spin mode before sticky icons are processed.
            await _slotSwitcher.SwitchAsync(_switcherConfig.ReSpinMode, token);
            await _iconProcessor.ProcessStickyIconsAsync(false, token);
            // Sent last, only after the switch and the sticky-icon processing have both completed.
            // If either is cancelled, `Start` is never sent.
            _eventAggregator.SendMessage<Start>();
        }
    }
}
