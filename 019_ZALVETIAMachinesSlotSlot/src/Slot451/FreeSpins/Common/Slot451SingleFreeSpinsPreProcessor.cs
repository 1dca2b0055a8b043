/*
 * Runs before each single free spin. It starts the action from the injected action provider on the
 * frame pulse and returns that task, wrapped with WithCancellation using the caller's token. Apart
 * from constructor parameter order, the code matches the double pre-processor; which action starts
 * depends on the provider injected.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;

public class Slot451SingleFreeSpinsPreProcessor : IFreeSpinsPreProcessor
{
    private readonly ISlotActionProvider _slotActionProvider;
    private readonly IFramePulse _framePulse;

    public string FreeSpinsType { get; }

    public Slot451SingleFreeSpinsPreProcessor(string freeSpinsType, ISlotActionProvider slotActionProvider,
        IFramePulse framePulse)
    {
        FreeSpinsType = freeSpinsType;
        _slotActionProvider = slotActionProvider;
        _framePulse = framePulse;
    }
    
    public Task ProcessAsync(CancellationToken token)
    {
        return _framePulse.StartActionAsync(_slotActionProvider.GetAction(), token).WithCancellation(token);
    }
}
