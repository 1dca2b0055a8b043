using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot223.StateMachine
{
    /// <summary>
    /// The base machine's init-to-scatter transition matches a response that is both scatter and bonus, as
    /// InitToBonusRecovery does; Slot223's leaves such a response to the bonus recovery.
    /// </summary>
    internal class Slot223InitToScatter<TResponse> : InitToScatter<TResponse> where TResponse : SpinResponse
    {
        public Slot223InitToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return base.ResponseEventTest(re) && !re.Response.IsBonus;
        }
    }
}
