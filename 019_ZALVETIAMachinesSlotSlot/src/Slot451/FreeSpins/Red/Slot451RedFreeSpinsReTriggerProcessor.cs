/*
 * Handles a red free spin that awards more free spins. ProcessAsync sets busy-stop when a footer
 * view exists, awaits the plain scatter pass, switches the footer to busy-spin, shows the
 * free-spins start popup and runs the single wheel process. It then plays the win lines alongside
 * the win-box update and returns the footer to idle-spin. Compared with the blue retrigger, it
 * adds the wheel step after the popup and keeps the footer busy until the end.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Red;

public class Slot451RedFreeSpinsReTriggerProcessor : IFreeSpinsReTriggerProcessor
{
    private readonly ISpinStopFooter _footer;
    private readonly Slot451WheelProcessor _wheelProcessor;
    private readonly Slot451ScatExecutionController _scatExecutionController;
    private readonly IFooterWinAmountController _totalWinController;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly IFramePulse _framePulse;
    private readonly WinLineActionFactory _winLineFactory;
    private readonly IFreeSpinStartPopupController _freeSpinStartPopupController;

    public string FreeSpinsType { get; }

    public Slot451RedFreeSpinsReTriggerProcessor(string freeSpinsType,
        ISpinStopFooter footer,
        Slot451WheelProcessor wheelProcessor,
        Slot451ScatExecutionController scatExecutionController,
        IFooterWinAmountController totalWinController,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        IFramePulse framePulse, WinLineActionFactory winLineFactory, IFreeSpinStartPopupController freeSpinStartPopupController)
    {
        FreeSpinsType = freeSpinsType;
        _footer = footer;
        _wheelProcessor = wheelProcessor;
        _scatExecutionController = scatExecutionController;
        _totalWinController = totalWinController;
        _spinModel = spinModel;
        _framePulse = framePulse;
        _winLineFactory = winLineFactory;
        _freeSpinStartPopupController = freeSpinStartPopupController;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        if (_footer.SlotFooter != null) _footer.ToBusyStop();

        await _scatExecutionController.ExecuteSingleScatProcessAsync(token);

        _footer.ToBusySpin();

        // Here the popup comes before the wheel, while the red post-processor goes straight from
        // the scatter pass to the wheel.
        await _freeSpinStartPopupController.ShowPopupAsync(token);
        await _wheelProcessor.SingleProcessAsync(token);
        
        // The win-box delay here is the fixed value 300, not the WinBoxAnimationDelay config value
        // that the other processors pass; this class takes no Slot451FreeSpinsConfig at all.
        await Task.WhenAll(_framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.FreeSpin), token), _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, 300, token)).WithCancellation(token);
        _footer.ToIdleSpin();
    }
}
