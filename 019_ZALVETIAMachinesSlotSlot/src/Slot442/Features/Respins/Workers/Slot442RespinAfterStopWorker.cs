/*
 * After each re-spin stops, waits the configured after-stop delay and then runs the sticky icon
 * steps in turn: add new sticky icons, add new plus sticky icons, upgrade, set links, upgrade
 * again, and upgrade unlinked icons. Each step is awaited before the next one starts.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Workers;

public class Slot442RespinAfterStopWorker : IWorker
{
    private readonly ISlot442StickyIconProcessor _stickyIconProcessor;
    private readonly Slot442MainConfig           _mainConfig;

    public Slot442RespinAfterStopWorker(
        ISlot442StickyIconProcessor stickyIconProcessor,
        Slot442MainConfig mainConfig
    )
    {
        _stickyIconProcessor = stickyIconProcessor;
        _mainConfig = mainConfig;
    }
    
    public async Task DoWorkAsync(CancellationToken token)
    {
        // The delay is read from configuration on every call, so config changes take effect on the
        // next stop.
        await GameTimer.Wait(_mainConfig.AnimationsConfig.AfterSlotStopDelay);
        await _stickyIconProcessor.AddNewStickyIconsAsync(token, false);
        await _stickyIconProcessor.AddNewPlusStickyIconsAsync(token);

        // Upgrade runs once with false before linking and once with true after it, so the linking
        // pass sits between the two upgrade passes.
        await _stickyIconProcessor.UpgradeStickyIconsAsync(false, token);
        await _stickyIconProcessor.SetLinkedStickyIconsAsync(false, false, token);
        await _stickyIconProcessor.UpgradeStickyIconsAsync(true, token);
        // Unlinked icons are upgraded last, after links have been set for this stop.
        await _stickyIconProcessor.UpgradeUnLinkedStickyIconsAsync(token);
    }
}
