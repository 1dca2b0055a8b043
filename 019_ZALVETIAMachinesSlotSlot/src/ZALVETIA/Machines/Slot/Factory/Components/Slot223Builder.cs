using ZALVETIA.Machines.Slot.Slot.Slot223.StateMachine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot223 game components: the game state machine's set, on Slot223's state machine (a response
    /// that is both scatter and bonus recovers the bonus at start).
    /// </summary>
    public class Slot223Builder : CommonGameStateMachineBuilder
    {
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot223GameStateMachineComponent());
        }
    }
}
