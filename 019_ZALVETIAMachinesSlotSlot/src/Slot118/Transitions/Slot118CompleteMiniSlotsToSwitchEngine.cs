using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot118.Transitions
{
    /// <summary>Once the mini slots completed their answer (no bonus), the engines are switched (the answer is posted again).</summary>
    internal class Slot118CompleteMiniSlotsToSwitchEngine<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public Slot118CompleteMiniSlotsToSwitchEngine(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return !re.Response.IsBonus;
        }
    }
}
