/*
 * Adjusts each received response before the base state machine component processes it. It always
 * saves the original view reels first.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class Slot200RespinMultiEngineGameStateMachineComponent : RespinMultiEngineGameStateMachineComponent
    {
        private readonly ISlot200ViewReelsProcessor _viewReelsProcessor;

        public Slot200RespinMultiEngineGameStateMachineComponent(ISlot200ViewReelsProcessor viewReelsProcessor, int animEngineIndex = -1)
            : base(animEngineIndex)
        {
            _viewReelsProcessor = viewReelsProcessor;
        }

        protected override void UpdateOnResponseReceived(SpinResponse response)
        {
            _viewReelsProcessor.SaveOriginalViewReels(response);

            // On the first response CurrentResponse is null, the lifted comparison is false, and
            // the trimming is skipped.
            if (_gameStateMachine.Stop.CurrentResponse?.ReSpinCount > 0)
            {
                // Strips the new response down to the wilds not present in the current stop
                // response, which is still the previous spin at this point.
                _viewReelsProcessor.LeaveOnlyNewWilds(response, _gameStateMachine.Stop.CurrentResponse);
            }

            // The base runs last, so it sees the already modified response.
            base.UpdateOnResponseReceived(response);
        }
    }
}
