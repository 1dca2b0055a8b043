using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot143;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 143 from its classes, in the form of 135's: a rhombus slot (five rows at most) on its own reel
    /// engine, whose braking system centres its shorter reels, played on the game state machine.
    /// </summary>
    public class Slot143Builder : CommonGameStateMachineBuilder
    {
        private readonly DefaultGraphicsSlotParams _params = new DefaultGraphicsSlotParams { SlotRows = 5 };

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _params;
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new ReelEngineComponent<Slot143ReelEngine>());
        }
    }
}
