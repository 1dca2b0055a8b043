/*
 * Handles a reel stop during re-spins. It passes the current and previous spin responses to the
 * landing animators, then starts the slot action provider's action on the frame pulse and returns
 * that task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Workers;

public class Slot442ReSpinStopWorker : IWorker
{
    private readonly IFramePulse _framePulse;
    private readonly ISlotActionProvider _actionProvider;
    private readonly IResponseProvider<SpinResponse> _responseProvider;
    private readonly IList<ILandingAnimator> _landingAnimators;

    public Slot442ReSpinStopWorker(IFramePulse framePulse,
        ISlotActionProvider actionProvider,
        IResponseProvider<SpinResponse> responseProvider,
        IList<ILandingAnimator> landingAnimators)
    {
        _framePulse = framePulse;
        _actionProvider = actionProvider;
        _responseProvider = responseProvider;
        _landingAnimators = landingAnimators;
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        // Runs before the action starts, so the animators have processed this response by the time
        // the stop action begins.
        BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
        // The action is fetched from the provider on every call and is not cached at construction.
        return _framePulse.StartActionSafeAsync(_actionProvider.GetAction(), token);
    }
}
