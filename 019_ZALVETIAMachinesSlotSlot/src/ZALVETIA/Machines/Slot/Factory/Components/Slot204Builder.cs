using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot204;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 204 on 137's builder (its config is 137's with its own free spins' slot): its re-spins' row engines
    /// play the re-spins but for a base re-spin, which its regular engine plays, and its game state machine's component
    /// takes each answer through its modifier before the split.
    /// </summary>
    public class Slot204Builder : Slot137Builder
    {
        /// <summary>The sticky cells of a base re-spin (invented: no file gives it).</summary>
        private const int BaseRespinStickyCount = 6;

        public Slot204Builder() : base(new Slot204Config())
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            var respinDetector = new Slot204RespinActivityEngineDetector(new Slot204BaseRespinDetector(BaseRespinStickyCount));
            return PostConstructionFactory.Create(() => new Slot137SlotParams(respinDetector, AnimEngineIndex));
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot204GameStateMachineComponent(AnimEngineIndex, new Slot204StickyIconsModifier()));
        }
    }
}
