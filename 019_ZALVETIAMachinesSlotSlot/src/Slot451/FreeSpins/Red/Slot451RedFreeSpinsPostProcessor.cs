/*
 * Runs after each red free spin. ProcessAsync sets the footer to busy-stop when a footer view
 * exists, awaits the plain scatter pass, sets the footer to busy-spin and awaits the single wheel
 * process. It then plays the free-spin win lines while the win box animates to
 * FreeSpinAccumulatedWin with the configured delay, and finally sets the footer to idle-spin.
 * Unlike the blue post-processor, it uses the scatter pass without multiplier and adds the wheel
 * step.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Red;

public class Slot451RedFreeSpinsPostProcessor : IFreeSpinsPostProcessor
{
    private readonly ISpinStopFooter _footer;
    private readonly Slot451WheelProcessor _wheelProcessor;
    private readonly Slot451ScatExecutionController _scatExecutionController;
    private readonly IFooterWinAmountController _totalWinController;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly IFramePulse _framePulse;
    private readonly WinLineActionFactory _winLineFactory;
    private readonly Slot451FreeSpinsConfig _freeSpinsConfig;

    public string FreeSpinsType { get; }

    public Slot451RedFreeSpinsPostProcessor(string freeSpinsType,
        ISpinStopFooter footer,
        Slot451WheelProcessor wheelProcessor,
        Slot451ScatExecutionController scatExecutionController,
        IFooterWinAmountController totalWinController,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        IFramePulse framePulse, WinLineActionFactory winLineFactory, Slot451FreeSpinsConfig freeSpinsConfig)
    {
        FreeSpinsType = freeSpinsType;
        _footer = footer;
        _wheelProcessor = wheelProcessor;
        _scatExecutionController = scatExecutionController;
        _totalWinController = totalWinController;
        _spinModel = spinModel;
        _framePulse = framePulse;
        _winLineFactory = winLineFactory;
        _freeSpinsConfig = freeSpinsConfig;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        if (_footer.SlotFooter != null) _footer.ToBusyStop();
        await _scatExecutionController.ExecuteSingleScatProcessAsync(token);

        // Busy-spin stays in effect through the wheel and the win presentation; the footer goes
        // back to idle-spin only after both parallel tasks complete.
        _footer.ToBusySpin();

        // The wheel is awaited only after the scatter pass has finished, so the two never overlap.
        await _wheelProcessor.SingleProcessAsync(token);
        
        // Both tasks start together and this waits for both; the combined wait goes through
        // WithCancellation with the same token.
        await Task.WhenAll(_framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.FreeSpin), token), _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token)).WithCancellation(token);

        _footer.ToIdleSpin();
    }
}
