/*
 * Handles a blue free spin that awards more free spins. ProcessAsync sets the footer to busy-stop
 * when a footer view exists, awaits the scatter pass with multiplier, shows the free-spins start
 * popup, returns the footer to idle-spin, and then plays the free-spin win lines while the win box
 * moves to the accumulated total. Each step awaits the one before it, so the popup appears only
 * after the scatter handling has finished.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Blue;

public class Slot451BlueFreeSpinsReTriggerProcessor : IFreeSpinsReTriggerProcessor
{
    private readonly ISpinStopFooter _footer;
    private readonly Slot451ScatExecutionController _scatExecutionController;
    private readonly IFooterWinAmountController _totalWinController;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly IFreeSpinStartPopupController _freeSpinStartPopupController;
    private readonly IFramePulse _framePulse;
    private readonly WinLineActionFactory _winLineFactory;
    private readonly Slot451FreeSpinsConfig _freeSpinsConfig;

    public string FreeSpinsType { get; }

    public Slot451BlueFreeSpinsReTriggerProcessor(string freeSpinsType,
        ISpinStopFooter footer,
        Slot451ScatExecutionController scatExecutionController,
        IFooterWinAmountController totalWinController,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        IFreeSpinStartPopupController freeSpinStartPopupController,
        IFramePulse framePulse, WinLineActionFactory winLineFactory, Slot451FreeSpinsConfig freeSpinsConfig)
    {
        FreeSpinsType = freeSpinsType;
        _footer = footer;
        _scatExecutionController = scatExecutionController;
        _totalWinController = totalWinController;
        _spinModel = spinModel;
        _freeSpinStartPopupController = freeSpinStartPopupController;
        _framePulse = framePulse;
        _winLineFactory = winLineFactory;
        _freeSpinsConfig = freeSpinsConfig;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        // Busy-stop is set before the first await, so the footer is already in that state while
        // the scatter pass and the popup run.
        if (_footer.SlotFooter != null) _footer.ToBusyStop();

        await _scatExecutionController.ExecuteSingleScatProcessWithMultiplierAsync(token);

        // The popup is awaited, so the footer change and the win presentation below wait until it
        // closes.
        await _freeSpinStartPopupController.ShowPopupAsync(token);

        _footer.ToIdleSpin();

        // This ends the same way as the blue post-processor: the lines and the win-box animation
        // run together, using FreeSpinAccumulatedWin and the configured WinBoxAnimationDelay.
        await Task.WhenAll(_framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.FreeSpin), token), _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token)).WithCancellation(token);
    }
}
