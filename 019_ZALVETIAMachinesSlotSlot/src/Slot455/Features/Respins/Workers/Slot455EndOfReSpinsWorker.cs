/*
 * Finishes re-spins. It puts the footer into busy-stop, plays the end sequence of counter reveal
 * and sticky-icon collection, and sends `Stop` then `End`. It then refills the main engine reel
 * with random regular icons, switches the slot to free-spin mode and returns the footer to normal
 * idle spin. Nothing here catches exceptions, so a cancellation thrown during the end sequence
 * skips every later step.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Workers
{
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
    using ZALVETIA.Machines.Slot.Events.ReelsEvents;
    using ZALVETIA.Machines.Slot.Events.RespinEvents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
    using Slots.Common;

    public class Slot455EndOfReSpinsWorker : IWorker
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly Slot455ReSpinReelStateController _reSpinReelStateController;
        private readonly Slot455SwitcherConfig _switcherConfig;
        private readonly Slot455ReSpinsEndController _reSpinsEndController;

        public Slot455EndOfReSpinsWorker(
            IEventAggregator eventAggregator,
            ISpinStopFooter footer,
            IMultiModeSlotSwitcher slotSwitcher,
            Slot455ReSpinReelStateController reSpinReelStateController, 
            Slot455SwitcherConfig switcherConfig,
            Slot455ReSpinsEndController reSpinsEndController)
        {
            _eventAggregator = eventAggregator;
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _reSpinReelStateController = reSpinReelStateController;
            _switcherConfig = switcherConfig;
            _reSpinsEndController = reSpinsEndController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            _footer.ToBusyStop();

            // Cancellation during the reveal delay throws and stops this method. Cancellation
            // during the sticky-icon walk only ends that walk, so the steps below still run.
            await _reSpinsEndController.PlayEndRespinsAsync(token);

            _eventAggregator.SendMessage<Stop>();
            _eventAggregator.SendMessage<End>();
            // Runs before the switch to free-spin mode.
            _reSpinReelStateController.FillMainEngineReelWithRandomRegularIcons();
            await _slotSwitcher.SwitchAsync(_switcherConfig.FreeSpinMode, token);
            // Re-spin mode is turned off only after the switch has completed.
            _footer.SetReSpinMode(false);
            _footer.ToIdleSpin();
        }
    }
}
