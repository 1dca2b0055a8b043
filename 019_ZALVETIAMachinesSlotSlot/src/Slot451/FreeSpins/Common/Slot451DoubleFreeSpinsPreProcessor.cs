/*
 * Runs before each double free spin. It starts the action from the injected action provider on the
 * frame pulse and returns that task, wrapped with WithCancellation using the caller's token. The
 * action is fetched from the provider again on every call, and this class uses the plain
 * StartActionAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;

public class Slot451DoubleFreeSpinsPreProcessor : IFreeSpinsPreProcessor
{
    private readonly IFramePulse _framePulse;
    private readonly ISlotActionProvider _startActionProvider;

    public string FreeSpinsType { get; }

    public Slot451DoubleFreeSpinsPreProcessor(string freeSpinsType, IFramePulse framePulse, ISlotActionProvider startActionProvider)
    {
        _framePulse = framePulse;
        _startActionProvider = startActionProvider;
        FreeSpinsType = freeSpinsType;
    }
    
    public Task ProcessAsync(CancellationToken token)
    {
        return _framePulse.StartActionAsync(_startActionProvider.GetAction(), token).WithCancellation(token);
    }
}
