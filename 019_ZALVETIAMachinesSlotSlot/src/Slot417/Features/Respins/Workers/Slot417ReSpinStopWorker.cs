/*
 * Worker that plays the slot action provider's action on the frame pulse when a respin stops. The
 * returned task ends when that action ends.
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

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers
{
    public class Slot417ReSpinStopWorker : IWorker
    {
        private readonly ISlotActionProvider _actionProvider;
        private readonly IFramePulse _framePulse;

        public Slot417ReSpinStopWorker(
            IFramePulse framePulse,
            ISlotActionProvider actionProvider,
            IResponseProvider<SpinResponse> responseProvider,
            IList<ILandingAnimator> landingAnimators)
        {
            _framePulse = framePulse;
            _actionProvider = actionProvider;
        }

        /// <summary>
        /// GetAction is called on each run, so every stop gets whatever action the provider returns
        /// at that moment. The token is only passed to StartActionSafeAsync and is not wrapped in
        /// WithCancellation.
        /// </summary>
        public Task DoWorkAsync(CancellationToken token)
        {
            return _framePulse.StartActionSafeAsync(_actionProvider.GetAction(), token);
        }
    }
}
