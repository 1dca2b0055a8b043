/*
 * Runs the exit from re-spins back to the base game. DoWorkAsync clears the shared re-spin mode
 * key, puts the footer into busy stop, sends Stop and plays the re-spin end flow. It then sends
 * End and runs the slot switch alongside the end popup. Afterwards it may push the accumulated
 * free-spin win and update the balance, depending on the free-spin count and two conditions, and
 * returns the footer to idle. The switch path changes the background and bowls, refills the
 * regular engine with regular icons, removes sticky icons and switches to the base game mode.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.SlotGame.Balance;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Evtero;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Workers;

public class Slot442EndOfReSpinsWorker : IWorker
{
    /// <summary>
    /// Pause before the visual switch, so the end popup shown in parallel starts first.
    /// </summary>
    private const int SlotSwitchDelay = 500;
    private readonly ICondition                     _isFreeSpinStart;
    private readonly ICondition                     _isFreeSpins;
    private readonly IResponseProvider<Slot442MaasSpinModel>    _responseProvider;
    private readonly Slot442BowlController          _bowlController;
    private readonly IEventAggregator              _eventAggregator;
    private readonly ISpinStopFooter                _footer;
    private readonly IMultiModeSlotSwitcher         _slotSwitcher;
    private readonly IReSpinsEndPopupController     _reSpinsEndController;
    private readonly Slot442MainConfig              _mainConfig;
    private readonly Slot442ReSpinReelStateController _reSpinReelStateController;
    private readonly Slot442BackgroundController     _backgroundController;
    private readonly ISlot442StickyIconProcessor     _stickyIconProcessor;
    private readonly SlotBalanceController          _balanceController;
    private readonly ISlotSharedDataStorage         _sharedDataStorage;
    private readonly ISlot414ReSpinEndFlowController _reSpinsFlowEndController;

    public Slot442EndOfReSpinsWorker(
        IConditionProvider conditionProvider,
        IEventAggregator eventAggregator,
        ISpinStopFooter footer,
        IMultiModeSlotSwitcher slotSwitcher,
        IReSpinsEndPopupController reSpinsEndController,
        Slot442MainConfig mainConfig,
        Slot442ReSpinReelStateController reSpinReelStateController,
        IResponseProvider<Slot442MaasSpinModel> responseProvider,
        Slot442BackgroundController backgroundController,
        ISlot442StickyIconProcessor stickyIconProcessor,
        Slot442BowlController bowlController,
        ISlotSharedDataStorage    sharedDataStorage,
        ISlot414ReSpinEndFlowController     reSpinsFlowEndController,
        SlotBalanceController balanceController
    )
    {
        // Both conditions are looked up by name once, at construction, and evaluated later in
        // DoWorkAsync.
        _isFreeSpinStart             = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
        _isFreeSpins                 = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        _eventAggregator             = eventAggregator;
        _footer                      = footer;
        _slotSwitcher                = slotSwitcher;
        _reSpinsEndController        = reSpinsEndController;
        _mainConfig                  = mainConfig;
        _reSpinReelStateController   = reSpinReelStateController;
        _responseProvider            = responseProvider;
        _backgroundController        = backgroundController;
        _stickyIconProcessor         = stickyIconProcessor;
        _bowlController              = bowlController;
        _sharedDataStorage           = sharedDataStorage;
        _reSpinsFlowEndController    = reSpinsFlowEndController;
        _balanceController = balanceController;
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        // Clears the key that Slot442BeginReSpinsWorker set when re-spins began.
        _sharedDataStorage.Clear("RespinModeFakeReels");
        
        _footer.ToBusyStop();
        _eventAggregator.SendMessage<Stop>();
        // The end flow is awaited between Stop and End, so End handlers run only after it
        // completes.
        await _reSpinsFlowEndController.PlayFlowAsync(token);
        
        _eventAggregator.SendMessage<End>();
        // Both the switch and the end popup must finish before the win and balance steps below
        // run.
        await Task.WhenAll(
            SwitchSlotWithDelayAsync(token),
            _reSpinsEndController.ShowPopupAsync(token)
        );
        // Runs only when the total free spin count is positive; a count of zero skips the update.
        if (_responseProvider.Current.TotalFreeSpinCount > 0)
        {  
            // Sends the current response's accumulated free-spin win as a DefaultUpdateWinEvent.
            _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(_responseProvider.Current.FreeSpinAccumulatedWin));
        }
        // The condition is true when free spins are starting or when not in free spins. For
        // example, IsFreeSpins true and IsFreeSpinsStart false gives false Or false, so the
        // balance is not updated.
        if (_isFreeSpinStart.Or(_isFreeSpins.GetInverted()).IsSatisfied())
        {
            _balanceController.UpdateBalance(_responseProvider.Current.WinAmount);
        }

        // Idle is set last, after the popup, switch and balance steps, so the footer leaves the
        // busy state only once the exit is complete.
        _footer.ToIdleSpin();
    }

    private async Task SwitchSlotWithDelayAsync(CancellationToken token)
    {
        await GameTimer.Wait(SlotSwitchDelay, token: token);
        _backgroundController.ChangeBackground();
        _bowlController.UpdateBowlsAsync(token, false);
        // The regular engine is refilled before the switch to the base game mode.
        _reSpinReelStateController.FillMainEngineReelWithRandomRegularIconsAsync(token);
        // Sticky icons are removed before the mode switch.
        _stickyIconProcessor.RemoveIcons();
        await _slotSwitcher.SwitchAsync(_mainConfig.SwitcherConfig.BaseGameMode, token);
        // The footer leaves re-spin mode only after the switch to the base game mode has
        // completed.
        _footer.SetReSpinMode(false);
    }
}
