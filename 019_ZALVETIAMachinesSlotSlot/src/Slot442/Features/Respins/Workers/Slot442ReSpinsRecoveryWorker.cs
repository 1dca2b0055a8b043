/*
 * Rebuilds re-spin mode in one pass, without the delays, award animations and popup used by
 * Slot442BeginReSpinsWorker. DoWorkAsync puts the footer into re-spin mode and busy spin, resets
 * the win, changes the background, sets static bowl states and shows the re-spin counter. It then
 * blanks the re-spin reels, switches to re-spin mode and sends Start. Sticky icons are rebuilt in
 * two awaited steps: initial icons first, then linked ones.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Workers;

public class Slot442ReSpinsRecoveryWorker : IWorker
{
    private readonly Slot442ReSpinReelStateController   _reSpinReelStateController;
    private readonly Slot442BackgroundController        _backgroundController;
    private readonly Slot442BowlController              _bowlController;
    private readonly Slot442SwitcherConfig              _switcherConfig;
    private readonly ICustomReSpinsIndicatorController   _reSpinCounterController;
    private readonly ISlot442StickyIconProcessor         _stickyIconProcessor;
    private readonly IMultiModeSlotSwitcher              _slotSwitcher;
    private readonly IEventAggregator                   _eventAggregator;
    private readonly ISpinStopFooter                     _footer;

    public Slot442ReSpinsRecoveryWorker(
        ISpinStopFooter                  footer,
        IMultiModeSlotSwitcher           slotSwitcher,
        IEventAggregator                eventAggregator,
        Slot442SwitcherConfig           switcherConfig,
        Slot442ReSpinReelStateController reSpinReelStateController,
        ICustomReSpinsIndicatorController reSpinCounterController,
        Slot442BackgroundController      backgroundController,
        ISlot442StickyIconProcessor      stickyIconProcessor,
        Slot442BowlController            bowlController
    )
    {
        _footer                     = footer;
        _slotSwitcher               = slotSwitcher;
        _eventAggregator            = eventAggregator;
        _switcherConfig              = switcherConfig;
        _reSpinReelStateController   = reSpinReelStateController;
        _reSpinCounterController     = reSpinCounterController;
        _backgroundController        = backgroundController;
        _stickyIconProcessor         = stickyIconProcessor;
        _bowlController              = bowlController;
    }
    

    public async Task DoWorkAsync(CancellationToken token)
    {
        _footer.SetReSpinMode(true);
        // Busy spin is set here, while Slot442BeginReSpinsWorker leaves the footer state alone.
        _footer.ToBusySpin();
        _footer.ResetWin();
        _backgroundController.ChangeBackground();
        // Passes true where Slot442BeginReSpinsWorker passes false.
        _bowlController.SetStaticBowlsStatesAsync(true, token);
        // Shows the indicator with true, while the begin worker passes false.
        _reSpinCounterController.ShowIndicator(true);
        // As in the begin worker, clearing runs before SwitchAsync, so the re-spin engines hold
        // the empty icon when the mode changes.
        await _reSpinReelStateController.ClearReelsAsync(token);
        await _slotSwitcher.SwitchAsync(_switcherConfig.ReSpinMode, token);
        // Start is fully qualified because this file does not import the RespinEvents namespace.
        _eventAggregator.SendMessage<Events.RespinEvents.Start>();
        // Both sticky steps receive true as the first argument here, where the begin worker passes
        // false. Linking follows immediately, with no delay between the two steps.
        await _stickyIconProcessor.AddInitialStickyIconsAsync(true, token);
        await _stickyIconProcessor.SetLinkedStickyIconsAsync(true, false, token);
    }
}
