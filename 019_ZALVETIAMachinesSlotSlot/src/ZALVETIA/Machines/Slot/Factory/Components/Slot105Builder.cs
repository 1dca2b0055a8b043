using ZALVETIA.Machines.Slot.Slot.Slot105;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 105 from its classes: a 5x3 slot on the game state machine whose regular spins play its surprise
    /// wilds (the oil-tower feature) on an answer with wild positions.
    /// </summary>
    public class Slot105Builder : CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams();
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot105RegularSpinAnimationComponent());
        }
    }
}
