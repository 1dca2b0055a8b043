/*
 * Runs the stop phase of a regular spin. When fast spin is off, it first hands the current and
 * previous spin responses and the landing animators to BaseLandingAnimator.ProcessResponse. It
 * then starts the action from the injected slot action provider on the frame pulse and returns
 * that task. Under fast spin the landing step is skipped and only the stop action runs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using Evtero;
using Slots.Common.Helpers;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Workers
{
    public class Slot451RegularSpinStopWorker : IWorker
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _slotActionProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot451RegularSpinStopWorker(IResponseProvider<SpinResponse> responseProvider, 
            IList<ILandingAnimator> landingAnimators,
            IFramePulse framePulse,
            ISlotActionProvider slotActionProvider, 
            ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
            _framePulse = framePulse;
            _slotActionProvider = slotActionProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // Landing processing runs synchronously, before the stop action is started, and
            // compares the current response with the previous one. It only happens when fast spin
            // is disabled.
            if (!_fastSpinConditionProvider.IsFastSpinEnabled()) BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);

            // The same token goes to StartActionSafeAsync and to WithCancellation, so the returned
            // task is tied to the caller's cancellation.
            return _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token).WithCancellation(token);
        }
    }
}
