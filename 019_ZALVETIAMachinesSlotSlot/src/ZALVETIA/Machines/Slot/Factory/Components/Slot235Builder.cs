using ZALVETIA.Machines.Slot.Slot.Slot235;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot235 game components: the game state machine's set on its state machine (Slot197's respin
    /// state machine, whose stop goes to the scatter when the response brings free spins).
    /// </summary>
    public class Slot235Builder : CommonGameStateMachineBuilder
    {
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot235GameStateMachineComponent());
        }
    }
}
