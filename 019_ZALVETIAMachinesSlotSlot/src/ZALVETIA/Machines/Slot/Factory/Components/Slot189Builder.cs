using ZALVETIA.Machines.Slot.Slot.Slot189;
using ZALVETIA.Machines.Slot.Slot.Slot203;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 189 (in the form of 203's builder): 203's one engine, whose wins scale its
    /// icons, and its reels' touch area, whose cheat area sits on the first engine's icon holder.
    /// </summary>
    public class Slot189Builder : MultiEngineScaleComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot203SlotParams());
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new Slot189ReelsTouchAreaComponent(0));
        }
    }
}
