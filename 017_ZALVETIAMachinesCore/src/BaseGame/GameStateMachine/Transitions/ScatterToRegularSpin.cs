/*
 * Moves from scatter to regular spin when the response is not a bonus, has no free spins and has
 * ProceedEvaluation false. It does not check the previous response, unlike ScatterToEndFreespin.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using ReelNetAPI;

public class ScatterToRegularSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public ScatterToRegularSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        var response = re.Response;
        return !response.IsBonus && response.FreeSpins.Count == 0 && !response.ProceedEvaluation;
    }
}
