/*
 * Moves from idle to the request state on any SpinEvent, testing only the event type.
 * AutoSpinEvent is handled separately by IdleToAutoSpinMakeRequest.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using Evtero.Events;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class IdleToMakeRequest : TransitionBase
{
    public IdleToMakeRequest(AbstractState targetState) : base(targetState)
    {
    }

    public override bool EventTest(Event e)
    {
        return e is SpinEvent;
    }
}
