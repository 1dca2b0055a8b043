/*
 * Moves from regular spin to idle when the response lists no free spins. It checks no bonus or
 * scatter flag, and a response with one or more free spins fails the test.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class RegularSpinToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public RegularSpinToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.FreeSpins.Count == 0;
    }
}
