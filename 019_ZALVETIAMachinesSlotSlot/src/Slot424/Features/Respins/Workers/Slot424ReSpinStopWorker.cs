/*
 * A worker for when respin reels stop. It first lets the landing animators process the current
 * response against the previous one. It then plays the action returned by the slot action provider
 * and completes when that action does.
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

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Workers
{
    public class Slot424ReSpinStopWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _actionProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;

        public Slot424ReSpinStopWorker(IFramePulse framePulse, ISlotActionProvider actionProvider, 
            IResponseProvider<SpinResponse> responseProvider, IList<ILandingAnimator> landingAnimators)
        {
            _framePulse = framePulse;
            _actionProvider = actionProvider;
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Runs synchronously before the action is fetched and started, and needs both the
            // current and the previous response from the provider.
            BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
            return _framePulse.StartActionSafeAsync(_actionProvider.GetAction(), token);
        }
    }
}
