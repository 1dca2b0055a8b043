/*
 * Guards the route from the engine switch to the next request: any response without a bonus that
 * still has free spins left passes.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot118.Transitions
{
    /// <summary>Free spins are left after the engines switched: the next free spin is asked.</summary>
    internal class Slot118SwitchEngineToMakeRequest<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public Slot118SwitchEngineToMakeRequest(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // The zone is not checked here, unlike the other switch routes; a bonus response fails
            // even with free spins left.
            return !re.Response.IsBonus && re.Response.FreeSpins.Count > 0;
        }
    }
}
