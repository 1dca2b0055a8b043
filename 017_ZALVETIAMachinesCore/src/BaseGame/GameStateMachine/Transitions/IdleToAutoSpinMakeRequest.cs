/*
 * Moves from idle to the auto-spin request state when the event is an AutoSpinEvent. It tests only
 * the event type.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using Evtero.Events;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class IdleToAutoSpinMakeRequest : AbstractTransition
{
    public IdleToAutoSpinMakeRequest(AbstractState targetState) : base(targetState)
    {
    }

    public override bool EventTest(Event e)
    {
        return e is AutoSpinEvent;
    }
}
