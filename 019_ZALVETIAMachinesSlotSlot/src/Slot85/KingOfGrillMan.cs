/*
 * Binds the grill master layout scene at the given resource path to a layout UI control with no
 * added behaviour.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;


namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    [SlotResource("slot/grillMaster/scene.object")]
    public class KingOfGrillMan : LayoutUiControl
    {
        public KingOfGrillMan(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
