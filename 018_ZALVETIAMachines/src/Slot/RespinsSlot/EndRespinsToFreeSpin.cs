/*
 * Fires when a respin round ends with free spins to play, whether the round ran within free spins
 * or won them. It then starts the next free spin by calling DoSpin on the given state machine.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>Respins ended within free spins (or won them): the free spins go on.</summary>
    public class EndRespinsToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        private readonly GameStateMachine<TResponse> _stateMachine;

        public EndRespinsToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder, GameStateMachine<TResponse> stateMachine)
            : base(targetState, responseHolder)
        {
            _stateMachine = stateMachine;
        }

        protected override void RepostEvent()
        {
            _stateMachine.DoSpin();
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // The previous response is not read: any FreeSpins.Count above zero without a bonus or
            // scatter fires, for example 5 left after the last respin.
            return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count > 0;
        }
    }
}
