using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot210;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot210 game components: the game state machine's set on its respin state machine, which
    /// redraws the top cells of its reels (four rows: the short reels' first cell is no real position) so that
    /// its tall icons show whole.
    /// </summary>
    public class Slot210Builder : CommonGameStateMachineBuilder
    {
        private readonly DefaultGraphicsSlotParams _parameters = new DefaultGraphicsSlotParams { SlotRows = 4 };

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot210RespinStateMachineComponent());
        }
    }
}
