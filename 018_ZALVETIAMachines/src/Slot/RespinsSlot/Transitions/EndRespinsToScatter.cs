/*
 * Leaves the end of re-spins for the scatter state whenever the response is a scatter; no count
 * and no PreviousResponse is read.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>Re-spins ended on a scatter.</summary>
public class EndRespinsToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public EndRespinsToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // IsScatter alone decides, so a scatter that still has re-spins or free spins left also
        // matches.
        return re.Response.IsScatter;
    }
}
