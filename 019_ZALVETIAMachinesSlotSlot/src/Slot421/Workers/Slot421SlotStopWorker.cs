/*
 * Runs a spin's reel-stop sequence in a fixed order. First the landing animators receive the
 * current and previous spin responses, then the precog animation is awaited. Next the slot's stop
 * action runs on the frame pulse, and last the scatter-animation token is renewed. The
 * scatter-icon and nudging workers read that same provider's token, so its renewal waits until
 * both awaited steps are done.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot421.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot421.Precog;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

    public class Slot421SlotStopWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly ISlotActionProvider _slotActionProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly SlotErrorHandler _errorHandler;
        private readonly Slot421PrecogController _precogController;
        private readonly Slot421ScatterIconAnimationTokenProvider _tokenProvider;

        public Slot421SlotStopWorker(IFramePulse framePulse, 
            ISlotActionProvider slotActionProvider, 
            IResponseProvider<SpinResponse> responseProvider,
            IList<ILandingAnimator> landingAnimators,
            SlotErrorHandler errorHandler,
            Slot421PrecogController precogController,
            Slot421ScatterIconAnimationTokenProvider tokenProvider)
        {
            _framePulse = framePulse;
            _slotActionProvider = slotActionProvider;
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
            _errorHandler = errorHandler;
            _precogController = precogController;
            _tokenProvider = tokenProvider;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // Runs synchronously before any await, passing Previous alongside Current to the
            // landing animators.
            BaseLandingAnimator.ProcessResponse<SpinResponse>(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
            // Precog is awaited first, so the stop action starts only after it ends. An exception
            // from precog is not caught in this worker and skips both the stop action and the
            // token update.
            await ExecutePrecogAnimationAsync(token);
            await ExecuteSlotActionAsync(token);
            // Reached only when no exception escapes the two steps; stop-action errors are handled
            // inside ExecuteSlotActionAsync and do not block it.
            _tokenProvider.UpdateToken();
        }
        
        private Task ExecutePrecogAnimationAsync(CancellationToken token)
        {
            return _precogController.StartPrecogAsync(token);
        }

        private async Task ExecuteSlotActionAsync(CancellationToken token)
        {
            try
            {
                // The action is fetched from the provider at call time, and both the run and
                // WithCancellation use the worker's token.
                await _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token).WithCancellation(token);
            }
            catch (Exception ex)
            {
                // Every exception, cancellation included, goes to SlotErrorHandler instead of
                // propagating, so the token update in DoWorkAsync stays reachable unless Handle
                // itself throws.
                await _errorHandler.Handle(ex, token);
            }
        }
    }
}
