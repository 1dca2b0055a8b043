/*
 * Game state transition that fires on a spin response only when it grants at least one free spin
 * and is flagged as scatter; a response with free spins but no scatter flag, or the reverse,
 * leaves it untaken.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    class StopToScatter<TResponse> : ResponseTransition<TResponse> where TResponse: SpinResponse
    {
        #region Constructors
        public StopToScatter(AbstractState targetState, 
            ResponseHolder<TResponse> responseHolder) 
            : base(targetState, responseHolder)
        {
        }
        #endregion

        #region Override methods
        protected override bool ResponseEventTest(ResponseEvent<TResponse> response)
        {
            return response.Response.FreeSpins.Count > 0 && response.Response.IsScatter;
        }
        #endregion
    }
}
