namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

/// <summary>In re-spins, a spin asks the server for the next re-spin.</summary>
public class RespinsToMakeRequest : TransitionBase
{
    public RespinsToMakeRequest(AbstractState targetState) : base(targetState)
    {
    }

    public override bool EventTest(Event e)
    {
        return e is SpinEvent;
    }
}
