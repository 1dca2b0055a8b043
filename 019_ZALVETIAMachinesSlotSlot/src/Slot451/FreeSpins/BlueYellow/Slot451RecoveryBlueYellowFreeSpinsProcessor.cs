/*
 * Puts the game back into Blue-Yellow free spins after a recovery. It calls the injected
 * controllers in one fixed, synchronous sequence: the double grid's background, then the
 * multiplier reset to its start value and shown static, then random icons and the indicator state
 * for the double mode, and last the switch to that mode. No state is kept between calls beyond the
 * injected references.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.BlueYellow;

/// <summary>
/// Restores Blue-Yellow free spins (joining the Blue and Yellow recoveries): the double
/// grid's background, icons, indicator and mode as Yellow's recovery sets them, the multiplier from the start as Blue's.
/// </summary>
public class Slot451RecoveryBlueYellowFreeSpinsProcessor : IRecoveryFreeSpinsProcessor
{
    private readonly Slot451FreeSpinsMultiplierProcessor _multiplierProcessor;
    private readonly Slot451SwitcherConfig _switcherConfig;
    private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
    private readonly Slot451BackgroundController _backgroundController;
    private readonly ICustomFreeSpinsIndicatorController _indicatorController;
    private readonly Slot451CustomFreeSpinsIndicatorConfig _customFreeSpinsIndicatorConfig;
    private readonly Slot451RandomIconsSetter _iconsSetter;

    /// <summary>
    /// The free spins kind this processor answers for. The modules fill this string with their mode
    /// id as text, e.g. "6" for the Blue-Red-Yellow module that registers it.
    /// </summary>
    public string FreeSpinsType { get; }

    public Slot451RecoveryBlueYellowFreeSpinsProcessor(string freeSpinsType,
        Slot451FreeSpinsMultiplierProcessor multiplierProcessor,
        Slot451SwitcherConfig switcherConfig,
        IMultiModeSlotSwitcher multiModeSlotSwitcher,
        Slot451BackgroundController backgroundController,
        ICustomFreeSpinsIndicatorController indicatorController,
        Slot451CustomFreeSpinsIndicatorConfig customFreeSpinsIndicatorConfig,
        Slot451RandomIconsSetter iconsSetter)
    {
        FreeSpinsType = freeSpinsType;
        _multiplierProcessor = multiplierProcessor;
        _switcherConfig = switcherConfig;
        _multiModeSlotSwitcher = multiModeSlotSwitcher;
        _backgroundController = backgroundController;
        _indicatorController = indicatorController;
        _customFreeSpinsIndicatorConfig = customFreeSpinsIndicatorConfig;
        _iconsSetter = iconsSetter;
    }

    public Task ProcessAsync(CancellationToken token)
    {
        _backgroundController.DoubleFreeSpins();
        // SetInitMultiplier comes before Static, so the multiplier is back at its start value
        // before it is shown as static.
        _multiplierProcessor.SetInitMultiplier();
        _multiplierProcessor.Static();
        // Icons and the final switch both take the switcher config's DoubleFreeSpinsMode, so the
        // icons are set for the same mode the switcher moves to.
        _iconsSetter.SetRandomIcons(_switcherConfig.DoubleFreeSpinsMode);
        _indicatorController.CustomState(_customFreeSpinsIndicatorConfig.DoubleDefaultState);
        _multiModeSlotSwitcher.Switch(_switcherConfig.DoubleFreeSpinsMode);

        // Every step runs synchronously, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
