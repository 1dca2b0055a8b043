/*
 * When the loaded game response reports pending re-spins, frees this component's resources on the
 * game thread instead of running the base start-animation setup.
 */
using System.Threading;
namespace ZALVETIA.Machines.Slot.SlotCommon
{
    // ReSpin state is different from default Base State
    // so we have to replace the State View it self
    internal class ReSpinStartSlotAnimationComponent :StartSlotAnimationComponent
    {
        public ReSpinStartSlotAnimationComponent(string animStateName = "anim",bool isPopup = true) :base(animStateName,isPopup)
        {
        }

        public override void Initialize()
        {
            // With no load context there is no response to inspect, so neither path runs.
            if(_loadContext == null)
            {
                return;
            }

            if (_loadContext.ResponseWrapper.GameResponse.lastSpinResult.reSpinCount > 0)
            {
                CancellationToken cancellationToken = _loadContext.CancellationTokenSource.Token;
                // Blocks until FreeResources finishes on the game thread; cancelling the load
                // token ends the wait with an OperationCanceledException.
                MachineEnvironment.Dispatcher
                           .ToGameThreadAsync(() => FreeResources())
                           .Wait(cancellationToken);

                return;
            }
            // Reached only when reSpinCount is zero or less.
            base.Initialize();
        }
    }
}
