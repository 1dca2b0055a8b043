/*
 * Ends a Blue-Yellow free spins round in a fixed order. It awaits the wheel's double process,
 * animates the footer to the answer's accumulated free spins win with the config's delay, and
 * awaits the end popup. Only after those steps does it return the multiplier to default, refill
 * the regular mode's icons and set the background to the base game state. It then resets the
 * total, switches the slot to the regular mode and idles the footer. The token goes only to the
 * three awaited steps, and the synchronous tail has no check of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.BlueYellow;

/// <summary>
/// Ends Blue-Yellow free spins (as Yellow's end with Blue's multiplier): the double grid's
/// wheel, the total and the end popup, then the regular layout back and the multiplier at its default.
/// </summary>
public class Slot451BlueYellowEndFreeSpinsProcessor : IEndFreeSpinsProcessor
{
    private readonly Slot451RandomIconsSetter _iconsSetter;
    private readonly Slot451BackgroundController _backgroundController;
    private readonly Slot451SwitcherConfig _switcherConfig;
    private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
    private readonly ISpinStopFooter _footer;
    private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
    private readonly IFreeSpinEndPopupController _endPopupController;
    /// <summary>
    /// Held as the concrete controller rather than the interface the other Blue-Yellow processors
    /// take, since this one also calls Reset.
    /// </summary>
    private readonly FooterWinAmountController _totalWinController;
    private readonly Slot451WheelProcessor _wheelProcessor;
    private readonly Slot451FreeSpinsMultiplierProcessor _multiplierProcessor;
    private readonly Slot451FreeSpinsConfig _freeSpinsConfig;

    /// <summary>
    /// Names the free spins type this processor serves, as passed in at construction.
    /// </summary>
    public string FreeSpinsType { get; }

    public Slot451BlueYellowEndFreeSpinsProcessor(string freeSpinsType,
        Slot451RandomIconsSetter iconsSetter,
        Slot451BackgroundController backgroundController,
        Slot451SwitcherConfig switcherConfig,
        IMultiModeSlotSwitcher multiModeSlotSwitcher,
        ISpinStopFooter footer,
        IResponseProvider<Slot451MaasSpinModel> spinModel,
        IFreeSpinEndPopupController endPopupController,
        FooterWinAmountController totalWinController,
        Slot451WheelProcessor wheelProcessor,
        Slot451FreeSpinsMultiplierProcessor multiplierProcessor,
        Slot451FreeSpinsConfig freeSpinsConfig)
    {
        FreeSpinsType = freeSpinsType;
        _iconsSetter = iconsSetter;
        _backgroundController = backgroundController;
        _switcherConfig = switcherConfig;
        _multiModeSlotSwitcher = multiModeSlotSwitcher;
        _footer = footer;
        _spinModel = spinModel;
        _endPopupController = endPopupController;
        _totalWinController = totalWinController;
        _wheelProcessor = wheelProcessor;
        _multiplierProcessor = multiplierProcessor;
        _freeSpinsConfig = freeSpinsConfig;
    }

    public async Task ProcessAsync(CancellationToken token)
    {
        await _wheelProcessor.DoubleProcessAsync(token);
        // The amount is read from the current answer after the wheel has finished, and the
        // footer's animation completes before the end popup opens.
        await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token);
        await _endPopupController.ShowPopupAsync(token);
        _multiplierProcessor.Default();
        // Icons are set for the regular mode before the switch to it, so the grid already holds
        // regular icons when the layout changes.
        _iconsSetter.SetRandomIcons(_switcherConfig.RegularSlotMode);
        _backgroundController.Bg();
        // The total is cleared only after the popup and the icon and background changes, never
        // while the popup is up.
        _totalWinController.Reset();
        _multiModeSlotSwitcher.Switch(_switcherConfig.RegularSlotMode);
        _footer.ToIdleSpin();
    }
}
