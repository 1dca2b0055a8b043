/*
 * Runs after each Blue-Yellow free spin. The footer goes busy while the double grid's scatters
 * play with the multiplier. The footer's amount then animates to the answer's accumulated free
 * spins win with the config's delay, and the footer returns to idle. Each step is awaited before
 * the next begins.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.BlueYellow;

/// <summary>
/// After each Blue-Yellow free spin (as Yellow's with Blue's multiplier): the double grid's
/// scatters fly with the multiplier, then the accumulated win is shown.
/// </summary>
public class Slot451BlueYellowFreeSpinsPostProcessor : IFreeSpinsPostProcessor
{
    private readonly Slot451ScatExecutionController _scatExecutionController;
    /// <summary>
    /// Typed as the interface, unlike the end processor, which takes the concrete controller for
    /// its Reset.
    /// </summary>
    private readonly IFooterWinAmountController _totalWinController;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly ISpinStopFooter _footer;
    private readonly Slot451FreeSpinsConfig _freeSpinsConfig;

    public string FreeSpinsType { get; }

    public Slot451BlueYellowFreeSpinsPostProcessor(string freeSpinsType,
        Slot451ScatExecutionController scatExecutionController,
        IFooterWinAmountController totalWinController,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        ISpinStopFooter footer,
        Slot451FreeSpinsConfig freeSpinsConfig)
    {
        FreeSpinsType = freeSpinsType;
        _scatExecutionController = scatExecutionController;
        _totalWinController = totalWinController;
        _spinModel = spinModel;
        _footer = footer;
        _freeSpinsConfig = freeSpinsConfig;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        // The busy state is set only when the footer has a slot footer, but ToIdleSpin at the end
        // is called either way.
        if (_footer.SlotFooter != null)
        {
            _footer.ToBusyStop();
        }

        await _scatExecutionController.ExecuteDoubleScatProcessWithMultiplierAsync(token);
        // The amount is read after the scatters finish, from whichever answer is current at that
        // moment.
        await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token);
        _footer.ToIdleSpin();
    }
}
