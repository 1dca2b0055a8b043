using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot135;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 135 from its classes: a rhombus slot (five reels of 5, 4, 3, 4 and 5 rows on its own reel
    /// engine, so five rows at most) on its respins state machine, which also leaves idle for a bonus answer.
    /// </summary>
    public class Slot135Builder : CommonGameStateMachineBuilder
    {
        /// <summary>Protected so that the machines built on this one change it (machine 165: its scene version).</summary>
        protected readonly DefaultGraphicsSlotParams _params = new DefaultGraphicsSlotParams { SlotRows = 5 };

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _params;
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new ReelEngineComponent<Slot135ReelEngine>());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new CustomGameStateMachineComponent<Slot135GameStateMachine<SpinResponse>>());
        }
    }
}
