/*
 * Runs the transition from the base game into re-spins. DoWorkAsync records the response's re-spin
 * mode id in shared storage under a key that Slot442EndOfReSpinsWorker clears. It then waits for
 * the fly-and-hit animation and plays the bowl award and the meter win in turn. Next it runs the
 * slot switch alongside the start popup, and finally applies linked sticky icons. The switch path
 * sets the footer to re-spin mode, changes the background and bowl states, blanks the re-spin
 * reels, switches to re-spin mode, sends the Start event and places the initial sticky icons.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Meter;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky;
using ZALVETIA.Machines.Shared.SharedServices;
using Evtero;
using Slots.Common;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Workers;

public class Slot442BeginReSpinsWorker : IWorker
{
    /// <summary>
    /// Pause length for GameTimer.Wait. It is used twice: before the slot switch begins, and after
    /// the switch and the popup have both finished.
    /// </summary>
    private const int Delay = 600;
    /// <summary>
    /// Pause before the bowl award, so the award follows the fly-and-hit animation.
    /// </summary>
    private const int FlyAndHitAnimationDelay = 1625;

    private readonly IResponseProvider<SpinResponse>   _spinResponseProvider;
    private readonly Slot442BackgroundController        _backgroundController;
    private readonly Slot442ReSpinReelStateController   _reSpinReelStateController;
    private readonly Slot442BowlController              _bowlController;
    private readonly Slot442MeterController             _meterController;
    private readonly Slot442SwitcherConfig              _switcherConfig;
    private readonly ICustomReSpinsIndicatorController   _reSpinCounterController;
    private readonly IReSpinsStartPopupController        _startPopupController;
    private readonly ISlot442StickyIconProcessor         _stickyIconProcessor;
    private readonly ISlotSharedDataStorage              _sharedDataStorage;
    private readonly ISpinStopFooter                     _footer;
    private readonly IMultiModeSlotSwitcher              _slotSwitcher;
    private readonly IEventAggregator                   _eventAggregator;

    public Slot442BeginReSpinsWorker(
        ISpinStopFooter                  footer,
        IMultiModeSlotSwitcher           slotSwitcher,
        IReSpinsStartPopupController     startPopupController,
        Slot442SwitcherConfig           switcherConfig,
        Slot442ReSpinReelStateController reSpinReelStateController,
        IEventAggregator                eventAggregator,
        ICustomReSpinsIndicatorController reSpinCounterController,
        Slot442BackgroundController      backgroundController,
        Slot442BowlController            bowlController,
        ISlot442StickyIconProcessor      stickyIconProcessor,
        ISlotSharedDataStorage           sharedDataStorage,
        IResponseProvider<SpinResponse>   spinResponseProvider,
        Slot442MeterController           meterController
    )
    {
        _footer                     = footer;
        _slotSwitcher               = slotSwitcher;
        _startPopupController        = startPopupController;
        _switcherConfig              = switcherConfig;
        _reSpinReelStateController   = reSpinReelStateController;
        _eventAggregator            = eventAggregator;
        _reSpinCounterController     = reSpinCounterController;
        _backgroundController        = backgroundController;
        _bowlController              = bowlController;
        _stickyIconProcessor         = stickyIconProcessor;
        _sharedDataStorage           = sharedDataStorage;
        _spinResponseProvider         = spinResponseProvider;
        _meterController             = meterController;
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        // Stored before any await, so readers see the re-spin mode id for the whole re-spin
        // session.
        _sharedDataStorage.Set("RespinModeFakeReels", _spinResponseProvider.Current.ReSpinModeId);
        
        await GameTimer.Wait(FlyAndHitAnimationDelay);
        await _bowlController.AwardAnimationAsync(token);
        await _meterController.WinMeterAsync(token);
        // The switch begins with its own delay, so the popup starts first and the reels change
        // underneath it. WhenAll continues only when both are done.
        await Task.WhenAll(
            SwitchSlotWithDelayAsync(token),
            _startPopupController.ShowPopupAsync(token)
        );
        await GameTimer.Wait(Delay, token: token);
        // The initial sticky icons are added at the end of the switch path, which has finished by
        // this point, so linking always follows them.
        await _stickyIconProcessor.SetLinkedStickyIconsAsync(false, true, token);
    }

    private async Task SwitchSlotWithDelayAsync(CancellationToken token)
    {
        // This delay lets the start popup, launched in parallel, appear before the footer,
        // background and reels change.
        await GameTimer.Wait(Delay, token: token);
        _footer.SetReSpinMode(true);
        _footer.ResetWin();
        _backgroundController.ChangeBackground();
        _bowlController.SetStaticBowlsStatesAsync(false, token);
        // Clearing runs before SwitchAsync, so the re-spin engines already hold the empty icon
        // when the mode changes.
        await _reSpinReelStateController.ClearReelsAsync(token);
        // Passes false where Slot442ReSpinsRecoveryWorker passes true.
        _reSpinCounterController.ShowIndicator(false);
        await _slotSwitcher.SwitchAsync(_switcherConfig.ReSpinMode, token);
        // Start is sent after SwitchAsync completes, so its handlers run with re-spin mode already
        // active.
        _eventAggregator.SendMessage<Start>();
        // Initial sticky icons go onto the reels cleared above. This step completes before
        // DoWorkAsync moves on to linking.
        await _stickyIconProcessor.AddInitialStickyIconsAsync(false, token);
    }
}
