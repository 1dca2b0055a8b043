/*
 * Handles a Blue-Yellow free spin that wins more free spins. It follows the post-processor's
 * steps: the footer goes busy if a slot footer exists, the double grid's scatters play with the
 * multiplier, and the footer's amount animates to the answer's accumulated free spins win. It then
 * awaits the start popup before idling the footer, so the footer stays busy through the popup.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.BlueYellow;

/// <summary>
/// A Blue-Yellow free spin that gives more of them (as Yellow's with Blue's multiplier): the
/// double grid's scatters fly with the multiplier, the accumulated win is shown, then the start popup.
/// </summary>
public class Slot451BlueYellowFreeSpinsReTriggerProcessor : IFreeSpinsReTriggerProcessor
{
    private readonly Slot451ScatExecutionController _scatExecutionController;
    private readonly IFooterWinAmountController _totalWinController;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly ISpinStopFooter _footer;
    private readonly IFreeSpinStartPopupController _freeSpinStartPopupController;
    /// <summary>
    /// Used only for the win box's animation delay.
    /// </summary>
    private readonly Slot451FreeSpinsConfig _freeSpinsConfig;

    public string FreeSpinsType { get; }

    public Slot451BlueYellowFreeSpinsReTriggerProcessor(string freeSpinsType,
        Slot451ScatExecutionController scatExecutionController,
        IFooterWinAmountController totalWinController,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        ISpinStopFooter footer,
        IFreeSpinStartPopupController freeSpinStartPopupController,
        Slot451FreeSpinsConfig freeSpinsConfig)
    {
        FreeSpinsType = freeSpinsType;
        _scatExecutionController = scatExecutionController;
        _totalWinController = totalWinController;
        _spinModel = spinModel;
        _footer = footer;
        _freeSpinStartPopupController = freeSpinStartPopupController;
        _freeSpinsConfig = freeSpinsConfig;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        // Without a slot footer the busy state is skipped, yet ToIdleSpin still runs at the end.
        if (_footer.SlotFooter != null)
        {
            _footer.ToBusyStop();
        }

        await _scatExecutionController.ExecuteDoubleScatProcessWithMultiplierAsync(token);
        await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token);
        // The start popup opens only after the win amount's animation has completed. The footer
        // goes idle only after the popup's task completes.
        await _freeSpinStartPopupController.ShowPopupAsync(token);
        _footer.ToIdleSpin();
    }
}
