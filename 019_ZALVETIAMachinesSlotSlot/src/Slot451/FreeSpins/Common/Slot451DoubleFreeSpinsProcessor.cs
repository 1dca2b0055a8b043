/*
 * Plays a double free spin. ProcessAsync passes the current and previous spin responses, together
 * with the injected landing animators, to BaseLandingAnimator.ProcessResponse. It then starts the
 * provider's stop action through StartActionSafeAsync and returns that task wrapped with
 * WithCancellation. The code matches the single free-spins processor; only the injected
 * dependencies and FreeSpinsType tell the two apart.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Common;

public class Slot451DoubleFreeSpinsProcessor : IFreeSpinsProcessor
{
    private readonly IFramePulse _framePulse;
    private readonly ISlotActionProvider _slotStopActionProvider;
    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly IList<ILandingAnimator> _landingAnimators;

    public string FreeSpinsType { get; }

    public Slot451DoubleFreeSpinsProcessor(string freeSpinsType,
        IFramePulse framePulse,
        ISlotActionProvider slotStopActionProvider,
        IResponseProvider<SpinResponse> responseProvider, IList<ILandingAnimator> landingAnimators)
    {
        FreeSpinsType = freeSpinsType;
        _framePulse = framePulse;
        _slotStopActionProvider = slotStopActionProvider;
        _responseProvider = responseProvider;
        _landingAnimators = landingAnimators;
    }

    public Task ProcessAsync(CancellationToken token)
    {
        // This call is synchronous, and it completes before the stop action is fetched from the
        // provider and started.
        BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
        
        return _framePulse.StartActionSafeAsync(_slotStopActionProvider.GetAction(), token).WithCancellation(token);
    }
}
