/*
 * Closes a single free-spins round. ProcessAsync awaits, in order: the scatter pass with
 * multiplier, the single wheel process, the free-spin win-line action, the win-box update to
 * FreeSpinAccumulatedWin with the configured delay, and the end popup. Only after the popup does
 * it return the multiplier processor to its default state, restore the base background and reset
 * the win box. Unlike the post-processors, the line action and the win box run one after the other
 * here, not in parallel.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;

public class Slot451EndSingleFreeSpinsProcessor : IEndFreeSpinsProcessor
{
    /// <summary>
    /// This field is typed as the concrete FooterWinAmountController, not the
    /// IFooterWinAmountController that the post and retrigger processors take; Reset is called on
    /// it at the end.
    /// </summary>
    private readonly FooterWinAmountController _totalWinController;
    private readonly IFreeSpinEndPopupController _endPopupController;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly Slot451BackgroundController _backgroundController;
    private readonly Slot451FreeSpinsMultiplierProcessor _multiplierProcessor;
    private readonly Slot451ScatExecutionController _scatExecutionController;
    private readonly WinLineActionFactory _winLineFactory;
    private readonly IFramePulse _framePulse;
    private readonly Slot451WheelProcessor _wheelProcessor;
    private readonly Slot451FreeSpinsConfig _freeSpinsConfig;

    public string FreeSpinsType { get; }

    public Slot451EndSingleFreeSpinsProcessor(string freeSpinsType,
        FooterWinAmountController totalWinController,
        IFreeSpinEndPopupController endPopupController,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        Slot451BackgroundController backgroundController,
        Slot451FreeSpinsMultiplierProcessor multiplierProcessor,
        Slot451ScatExecutionController scatExecutionController,
        WinLineActionFactory winLineFactory,
        IFramePulse framePulse, Slot451WheelProcessor wheelProcessor, Slot451FreeSpinsConfig freeSpinsConfig)
    {
        FreeSpinsType = freeSpinsType;
        _totalWinController = totalWinController;
        _endPopupController = endPopupController;
        _spinModel = spinModel;
        _backgroundController = backgroundController;
        _multiplierProcessor = multiplierProcessor;
        _scatExecutionController = scatExecutionController;
        _winLineFactory = winLineFactory;
        _framePulse = framePulse;
        _wheelProcessor = wheelProcessor;
        _freeSpinsConfig = freeSpinsConfig;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        await _scatExecutionController.ExecuteSingleScatProcessWithMultiplierAsync(token);
        
        await _wheelProcessor.SingleProcessAsync(token);
        // The line action has to finish before the win box starts updating, and the win box has to
        // finish before the popup appears.
        await _framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.FreeSpin), token).WithCancellation(token);
        await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token); 
        await _endPopupController.ShowPopupAsync(token);

        // These resets run after the popup, so the free-spins multiplier, background and total
        // stay in place while it is shown. An exception or cancellation from any await above skips
        // them.
        _multiplierProcessor.Default();
        _backgroundController.Bg();
        _totalWinController.Reset();
    }
}
