/*
 * Plays the precog action once on the frame pulse, then sends the precog node's state machine back
 * to its idle state, however the action ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Precog;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Precog
{
    public class Slot421PrecogController
    {
        private const string IdleStateId = "idle_1";

        private readonly IFramePulse _framePulse;
        private readonly IPrecogAnimationProvider _precogAnimationProvider;

        public Slot421PrecogController(IFramePulse framePulse, IPrecogAnimationProvider precogAnimationProvider)
        {
            _framePulse = framePulse;
            _precogAnimationProvider = precogAnimationProvider;
        }

        public async Task StartPrecogAsync(CancellationToken token)
        {
            try
            {
                // Cancellation is swallowed, so callers see a normal finish; other exceptions
                // still propagate after the finally block.
                await _framePulse.StartActionSafeAsync(_precogAnimationProvider.GetAction(), token).WithCancellation(token);
            }
            catch (OperationCanceledException)
            {
                //ignored
            }
            finally
            {
                // The null-conditional chain skips the event when the provider, the node or its
                // value is missing.
                _precogAnimationProvider?.PrecogNode?.Value?.PostStateMachineEvent(IdleStateId);
            }
        }
    }
}
