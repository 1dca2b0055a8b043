/*
 * Moves from init to idle only for a plain response: no scatter, no bonus, no free spins, and
 * ProceedEvaluation false. A response with ProceedEvaluation true fails this test even when every
 * other flag is clear.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;


namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class InitToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public InitToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        TResponse r = re.Response;
        return !r.IsScatter && !r.IsBonus && r.FreeSpins.Count == 0 && !r.ProceedEvaluation;
    }
}
