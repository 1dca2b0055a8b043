/*
 * Prepares a blue-yellow free-spins round, which runs in the double free-spins mode. ProcessAsync
 * sets the multiplier to static and default, extends the current response's view reels by 2 and
 * switches the background to the double free-spins look. It then fills random icons for the double
 * mode, switches the multi-mode slot to that mode and sets the indicator to the configured
 * double-win state. All of these calls are synchronous, and the method returns a completed task.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.BlueYellow;

public class Slot451BeginBlueYellowFreeSpinsProcessor : IBeginFreeSpinsProcessor
{
    private readonly Slot451FreeSpinsMultiplierProcessor _multiplierProcessor;
    private readonly Slot451SwitcherConfig _switcherConfig;
    private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
    private readonly Slot451BackgroundController _backgroundController;
    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly Slot451CustomFreeSpinsIndicatorConfig _customFreeSpinsIndicatorConfig;
    private readonly ICustomFreeSpinsIndicatorController _indicatorController;
    private readonly Slot451RandomIconsSetter _iconsSetter;

    public string FreeSpinsType { get; }

    public Slot451BeginBlueYellowFreeSpinsProcessor(string freeSpinsType,
        Slot451FreeSpinsMultiplierProcessor multiplierProcessor,
        Slot451SwitcherConfig switcherConfig,
        IMultiModeSlotSwitcher multiModeSlotSwitcher,
        Slot451BackgroundController backgroundController,
        IResponseProvider<SpinResponse> responseProvider,
        Slot451CustomFreeSpinsIndicatorConfig customFreeSpinsIndicatorConfig,
        ICustomFreeSpinsIndicatorController indicatorController,
        Slot451RandomIconsSetter iconsSetter)
    {
        FreeSpinsType = freeSpinsType;
        _multiplierProcessor = multiplierProcessor;
        _switcherConfig = switcherConfig;
        _multiModeSlotSwitcher = multiModeSlotSwitcher;
        _backgroundController = backgroundController;
        _responseProvider = responseProvider;
        _customFreeSpinsIndicatorConfig = customFreeSpinsIndicatorConfig;
        _indicatorController = indicatorController;
        _iconsSetter = iconsSetter;
    }

    public Task ProcessAsync(CancellationToken token)
    {
        _multiplierProcessor.Static();
        _multiplierProcessor.SetDefaultMultiplier();
        // ViewReels on the shared current response is replaced by the result of
        // ExtendGameFields(2), so every later reader of that response, here and after this method,
        // sees the extended reels instead of the original ones.
        _responseProvider.Current.ViewReels = _responseProvider.Current.ViewReels.ExtendGameFields(2);
        _backgroundController.DoubleFreeSpins();
        // Random icons are set for DoubleFreeSpinsMode before the switcher moves to that same
        // mode, so the icons and the mode both come from one config value.
        _iconsSetter.SetRandomIcons(_switcherConfig.DoubleFreeSpinsMode);
        _multiModeSlotSwitcher.Switch(_switcherConfig.DoubleFreeSpinsMode);
        // The state name comes from the indicator config, whereas the blue begin processor passes
        // the literal "default".
        _indicatorController.CustomState(_customFreeSpinsIndicatorConfig.DoubleWinState);
        
        return Task.CompletedTask;
    }
}
