/*
 * A UI control over a scene node, bound by its attribute to the resource
 * "slot/random_wild/scene.object".
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot236
{
    [SlotResource("slot/random_wild/scene.object")]
    public class Slot236RandomWild : UiControl
    {
        public Slot236RandomWild(AbstractNode rootNode) : base(rootNode) { }
    }
}
