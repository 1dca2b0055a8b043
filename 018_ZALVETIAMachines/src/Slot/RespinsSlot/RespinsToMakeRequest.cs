using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>In respins, a spin asks the server for the next respin.</summary>
    public class RespinsToMakeRequest : AbstractTransition
    {
        public RespinsToMakeRequest(AbstractState targetState)
            : base(targetState, null)
        {
        }

        public override bool EventTest(Event e)
        {
            return e is SpinEvent;
        }
    }
}
