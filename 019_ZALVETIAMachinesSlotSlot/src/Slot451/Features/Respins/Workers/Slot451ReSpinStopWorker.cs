using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Workers
{
    /// <summary>
    /// A re-spin's stop (written from its module, which hands it the re-spins' stop provider; as 455's): the landings of
    /// the answer against the one before, then the stop action.
    /// </summary>
    public class Slot451ReSpinStopWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _actionProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;

        public Slot451ReSpinStopWorker(IFramePulse framePulse, ISlotActionProvider actionProvider,
            IResponseProvider<SpinResponse> responseProvider, IList<ILandingAnimator> landingAnimators)
        {
            _framePulse = framePulse;
            _actionProvider = actionProvider;
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
            return _framePulse.StartActionSafeAsync(_actionProvider.GetAction(), token);
        }
    }
}
