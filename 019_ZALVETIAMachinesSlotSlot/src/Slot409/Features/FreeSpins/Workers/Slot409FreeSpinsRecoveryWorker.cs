/*
 * Restores free-spin presentation after recovery. It awaits the switch to the free-spin slot mode,
 * then shows the reel background's giant state for that same mode, and resets the bowl to its
 * default.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins.Workers
{
    public class Slot409FreeSpinsRecoveryWorker : IWorker
    {
        private readonly DefaultMultiModeSlotSwitcher _switcher;
        private readonly Slot409ReelBackgroundController _reelBackgroundController;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly Slot409BowlController _bowlController;

        public Slot409FreeSpinsRecoveryWorker(
            DefaultMultiModeSlotSwitcher switcher,
            Slot409ReelBackgroundController reelBackgroundController,
            Slot409SwitcherConfig switcherConfig,
            Slot409BowlController bowlController)
        {
            _switcher = switcher;
            _reelBackgroundController = reelBackgroundController;
            _switcherConfig = switcherConfig;
            _bowlController = bowlController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            await _switcher.SwitchAsync(_switcherConfig.FreeSpinSlotMode, token);
            // Runs only after the switch completes, so the background is set for the mode already
            // active. A cancelled or failed switch skips both this step and the bowl reset.
            _reelBackgroundController.ShowGiantState(_switcherConfig.FreeSpinSlotMode);
            _bowlController.Default();
        }
    }
}
