/*
 * Binds the fly-text layout scene at the given resource path to a layout UI control with no added
 * behaviour.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    [SlotResource("slot/grillMasterFlyText/scene.object")]
    public class KingOfGrillFlyText : LayoutUiControl
    {
        public KingOfGrillFlyText(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
