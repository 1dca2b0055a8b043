/*
 * Plays a single free spin. ProcessAsync passes the current and previous spin responses, with the
 * injected landing animators, to BaseLandingAnimator.ProcessResponse. It then starts the
 * provider's stop action through StartActionSafeAsync and returns that task wrapped with
 * WithCancellation.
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

public class Slot451SingleFreeSpinsProcessor : IFreeSpinsProcessor
{
    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly IList<ILandingAnimator> _landingAnimators;
    private readonly IFramePulse _framePulse;
    private readonly ISlotActionProvider _slotStopActionProvider;
    
    public string FreeSpinsType { get; }

    public Slot451SingleFreeSpinsProcessor(string freeSpinsType, 
        IResponseProvider<SpinResponse> responseProvider, 
        IList<ILandingAnimator> landingAnimators, 
        IFramePulse framePulse, 
        ISlotActionProvider slotStopActionProvider)
    {
        FreeSpinsType = freeSpinsType;
        _responseProvider = responseProvider;
        _landingAnimators = landingAnimators;
        _framePulse = framePulse;
        _slotStopActionProvider = slotStopActionProvider;
    }

    public Task ProcessAsync(CancellationToken token)
    {
        // The animator call runs synchronously and completes before the stop action is fetched and
        // started. Previous and Current are both read from the same response provider.
        BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
        return _framePulse.StartActionSafeAsync(_slotStopActionProvider.GetAction(), token).WithCancellation(token);
    }
}
