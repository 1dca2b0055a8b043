/*
 * Prepares the board when a blue free-spins round begins. ProcessAsync makes four synchronous
 * calls in a fixed order: it puts the multiplier processor into its static state, sets the custom
 * indicator to the literal "default" state, applies the default multiplier and switches the
 * background to the single free-spins look. It then returns an already completed task.
 */
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Blue;

public class Slot451BeginBlueFreeSpinsProcessor : IBeginFreeSpinsProcessor
{
    private readonly Slot451FreeSpinsMultiplierProcessor _multiplierProcessor;
    private readonly Slot451BackgroundController _backgroundController;
    private readonly ICustomFreeSpinsIndicatorController _indicatorController;

    public string FreeSpinsType { get; }

    public Slot451BeginBlueFreeSpinsProcessor(string freeSpinsType,
        Slot451FreeSpinsMultiplierProcessor multiplierProcessor,
        Slot451BackgroundController backgroundController,
        ICustomFreeSpinsIndicatorController indicatorController)
    {
        FreeSpinsType = freeSpinsType;
        _multiplierProcessor = multiplierProcessor;
        _backgroundController = backgroundController;
        _indicatorController = indicatorController;
    }

    /// <summary>
    /// Nothing here is awaited and the token is never read, so all the work is done before the
    /// returned task reaches the caller.
    /// </summary>
    public Task ProcessAsync(CancellationToken token)
    {
        _multiplierProcessor.Static();
        _indicatorController.CustomState("default");
        _multiplierProcessor.SetDefaultMultiplier();
        _backgroundController.SingleFreeSpins();
        
        return Task.CompletedTask;
    }
}
