using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot231;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>Builds machine 231 on 214's builder, whose state machine its own game state machine component makes; the free
    /// spins its bonus game ends on begin as the bonus ends.</summary>
    public class Slot231Builder : Slot214Builder
    {
        public Slot231Builder(ISlotConfigManager slotConfigManager) : base(slotConfigManager)
        {
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot231GameStateMachineComponent());
            _components.Add(new FreeSpinsAfterBonusComponent());
        }
    }
}
