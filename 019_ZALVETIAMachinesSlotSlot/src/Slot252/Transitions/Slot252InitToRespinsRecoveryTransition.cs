using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.Slot.Slot252.Transitions
{
    /// <summary>
    /// From the game's start to the re-spins' recovery when the start holds re-spins left, in free
    /// spins or not.
    /// </summary>
    public class Slot252InitToRespinsRecoveryTransition<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public Slot252InitToRespinsRecoveryTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return re.Response.ReSpinCount > 0 && !re.Response.IsBonus;
        }
    }
}
