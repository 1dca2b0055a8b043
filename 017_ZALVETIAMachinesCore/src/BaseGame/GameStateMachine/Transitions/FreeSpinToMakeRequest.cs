/*
 * Moves from free spin to the request state on any SpinEvent. It tests only the event type and
 * ignores the response, so every spin event qualifies.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using Evtero.Events;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class FreeSpinToMakeRequest : TransitionBase
{
    public FreeSpinToMakeRequest(AbstractState targetState) : base(targetState)
    {
    }
    public override bool EventTest(Event e)
    {
        return e is SpinEvent;
    }
}
