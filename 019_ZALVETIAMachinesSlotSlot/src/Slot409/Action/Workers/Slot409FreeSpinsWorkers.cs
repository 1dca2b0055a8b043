using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Action.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.Workers
{
    /// <summary>
    /// Free spins begin (with their popup and indicator): the free spins' slot mode, its reels' background in its
    /// default state (no giant icon stands yet; the recovery shows the giant one) and the bowl at rest, as the
    /// recovery worker sets them.
    /// </summary>
    public class Slot409BeginFreeSpinsWorker : IWorker
    {
        private readonly DefaultMultiModeSlotSwitcher _switcher;
        private readonly Slot409ReelBackgroundController _reelBackgroundController;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly Slot409BowlController _bowlController;

        public Slot409BeginFreeSpinsWorker(DefaultMultiModeSlotSwitcher switcher, Slot409ReelBackgroundController reelBackgroundController,
            Slot409SwitcherConfig switcherConfig, Slot409BowlController bowlController)
        {
            _switcher = switcher;
            _reelBackgroundController = reelBackgroundController;
            _switcherConfig = switcherConfig;
            _bowlController = bowlController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            await _switcher.SwitchAsync(_switcherConfig.FreeSpinSlotMode, token);
            _reelBackgroundController.ShowDefaultState(_switcherConfig.FreeSpinSlotMode);
            _bowlController.Default();
        }
    }

    /// <summary>
    /// Free spins end (after their end popup): back to the base game's slot mode, its reels' background in its default
    /// state and the bowl at the base game's milestone.
    /// </summary>
    public class Slot409FreeSpinsEndWorker : IWorker
    {
        private readonly DefaultMultiModeSlotSwitcher _switcher;
        private readonly Slot409ReelBackgroundController _reelBackgroundController;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly Slot409BowlController _bowlController;

        public Slot409FreeSpinsEndWorker(DefaultMultiModeSlotSwitcher switcher, Slot409ReelBackgroundController reelBackgroundController,
            Slot409SwitcherConfig switcherConfig, Slot409BowlController bowlController)
        {
            _switcher = switcher;
            _reelBackgroundController = reelBackgroundController;
            _switcherConfig = switcherConfig;
            _bowlController = bowlController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            await _switcher.SwitchAsync(_switcherConfig.RegularSlotMode, token);
            _reelBackgroundController.ShowDefaultState(_switcherConfig.RegularSlotMode);
            _bowlController.SetProgress();
        }
    }

    /// <summary>A free spin's wins: every engine's win scaled at once (the machine's win line provider, on the free spins' config).</summary>
    public class Slot409WinLinesWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly Slot409WinLineActionProvider _winLineActionProvider;

        public Slot409WinLinesWorker(IFramePulse framePulse, Slot409WinLineActionProvider winLineActionProvider)
        {
            _framePulse = framePulse;
            _winLineActionProvider = winLineActionProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _framePulse.StartActionSafeAsync(_winLineActionProvider.GetAction(), token);
        }
    }
}
