/*
 * Plays the actions that lead from a spin request to the reels stopping. When fast spin is off, it
 * first passes the current and previous spin responses to the landing animators and awaits the
 * precog animation action; with fast spin on, both are skipped. The slot action always runs last.
 * A cancellation during either awaited action is caught and recorded as a stop press, so the
 * worker finishes normally instead of passing the cancellation on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.Precog;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424MakeRequestToStopWorker : IWorker
    {
        private readonly IPrecogAnimationProvider _precogAnimationProvider;
        private readonly DefaultSlotStopPressedProvider _stopPressedProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _slotActionProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot424MakeRequestToStopWorker(
            IPrecogAnimationProvider precogAnimationProvider, 
            DefaultSlotStopPressedProvider stopPressedProvider, 
            IResponseProvider<SpinResponse> responseProvider,
            IList<ILandingAnimator> landingAnimators, 
            IFramePulse framePulse,
            ISlotActionProvider slotActionProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _precogAnimationProvider = precogAnimationProvider;
            _stopPressedProvider = stopPressedProvider;
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
            _framePulse = framePulse;
            _slotActionProvider = slotActionProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            try
            {
                if (!_fastSpinConditionProvider.IsFastSpinEnabled())
                {
                    // Landing animators are prepared from both the current and the previous
                    // response before the precog action starts.
                    BaseLandingAnimator.ProcessResponse(_responseProvider.Current, 
                             _responseProvider.Previous, _landingAnimators);

                    await _framePulse.StartActionSafeAsync(_precogAnimationProvider.GetAction(), token).WithCancellation(token);
                }
                
                // Runs in both branches, and with fast spin on it is the only action played.
                await _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token).WithCancellation(token);
            }
            catch (OperationCanceledException)
            {
                // Only OperationCanceledException is caught, and other exceptions still propagate.
                // Slot424SpinGameLogicComponentListener resets HasStopPressed to false at the next
                // spin.
                _stopPressedProvider.HasStopPressed = true;
            }     
        }
    }
}
