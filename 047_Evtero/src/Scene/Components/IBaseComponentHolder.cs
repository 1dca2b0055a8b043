/*
 * Exposes a holder's frame pulse and its state machine, which can be replaced.
 */
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;

namespace Evtero.Scene.Components
{
    public interface IBaseComponentHolder
    {
        IFramePulse FramePulse { get; }
        BaseState StateMachine { get; set; }
    }
}
