using ZALVETIA.Machines.Slot.Slot.Slot175.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 175 from its classes: a 5x3 slot on the game state machine whose spins' reels stop through its
    /// own stop actions (an anticipated reel speeds up by <see cref="Slot175ChangeVelocityForReelAction"/>).
    /// </summary>
    public class Slot175Builder : CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams();
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot175RegularSpinAnimationComponent());
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot175ScatterAnimationComponent());
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot175FreeSpinAnimationComponent());
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot175BonusAnimationComponent());
        }
    }
}
