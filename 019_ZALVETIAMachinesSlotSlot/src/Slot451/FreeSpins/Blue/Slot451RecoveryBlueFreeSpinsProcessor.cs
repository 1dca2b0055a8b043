/*
 * Restores the blue free-spins presentation when a round is resumed. ProcessAsync switches the
 * background to the single free-spins look, applies the multiplier's init value and then puts the
 * multiplier processor into its static state. Unlike the begin processor, it calls
 * SetInitMultiplier instead of SetDefaultMultiplier, leaves the indicator alone and sets the
 * static state last instead of first.
 */
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Blue;

public class Slot451RecoveryBlueFreeSpinsProcessor : IRecoveryFreeSpinsProcessor
{
    private readonly Slot451FreeSpinsMultiplierProcessor _multiplierProcessor;
    private readonly Slot451BackgroundController _backgroundController;

    public string FreeSpinsType { get; }

    public Slot451RecoveryBlueFreeSpinsProcessor(string freeSpinsType,
        Slot451FreeSpinsMultiplierProcessor multiplierProcessor,
        Slot451BackgroundController backgroundController)
    {
        FreeSpinsType = freeSpinsType;
        _multiplierProcessor = multiplierProcessor;
        _backgroundController = backgroundController;
    }

    public Task ProcessAsync(CancellationToken token)
    {
        _backgroundController.SingleFreeSpins();
        _multiplierProcessor.SetInitMultiplier();
        _multiplierProcessor.Static();
        
        return Task.CompletedTask;
    }
}
