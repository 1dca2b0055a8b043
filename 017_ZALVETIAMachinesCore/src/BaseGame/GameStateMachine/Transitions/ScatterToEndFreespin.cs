/*
 * Moves from scatter to end free spin when the response is not a bonus and has no free spins but
 * the previous one had some. With no previous response the test is false. For example, previous 2
 * free spins and current 0 matches.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class ScatterToEndFreespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public ScatterToEndFreespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus && PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0 && re.Response.FreeSpins.Count == 0;
    }
}
