/*
 * Runs after each blue free spin. ProcessAsync toggles the footer to busy-stop and then to
 * idle-spin when a footer view exists, and awaits the scatter pass with multiplier. It then plays
 * the free-spin win-line action while the win box moves to the accumulated total. The win box
 * takes FreeSpinAccumulatedWin from the current spin model and uses the configured
 * WinBoxAnimationDelay, so the shown total follows the model's running sum instead of adding this
 * spin's win locally.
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
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Blue;

public class Slot451BlueFreeSpinsPostProcessor : IFreeSpinsPostProcessor
{
    private readonly ISpinStopFooter _footer;
    private readonly Slot451ScatExecutionController _scatExecutionController;
    private readonly IFooterWinAmountController _totalWinController;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly IFramePulse _framePulse;
    private readonly WinLineActionFactory _winLineFactory;
    private readonly Slot451FreeSpinsConfig _freeSpinsConfig;

    public string FreeSpinsType { get; }

    public Slot451BlueFreeSpinsPostProcessor(string freeSpinsType,
        ISpinStopFooter footer,
        Slot451ScatExecutionController scatExecutionController,
        IFooterWinAmountController totalWinController,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        IFramePulse framePulse, WinLineActionFactory winLineFactory, Slot451FreeSpinsConfig freeSpinsConfig)
    {
        FreeSpinsType = freeSpinsType;
        _footer = footer;
        _scatExecutionController = scatExecutionController;
        _totalWinController = totalWinController;
        _spinModel = spinModel;
        _framePulse = framePulse;
        _winLineFactory = winLineFactory;
        _freeSpinsConfig = freeSpinsConfig;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        // Both footer calls are skipped when SlotFooter is null; when it is set, they happen one
        // after the other before any awaited work.
        if (_footer.SlotFooter != null)
        {
            _footer.ToBusyStop();
            _footer.ToIdleSpin();
        }

        await _scatExecutionController.ExecuteSingleScatProcessWithMultiplierAsync(token);

        // The line presentation and the win-box animation start at the same time and this waits
        // for both; the combined wait goes through WithCancellation with the same token.
        await Task.WhenAll(_framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.FreeSpin), token), _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token)).WithCancellation(token);
    }
}
