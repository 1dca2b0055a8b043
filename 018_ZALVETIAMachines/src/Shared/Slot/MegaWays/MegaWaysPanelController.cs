using ZALVETIA.Machines.Slot.Scene;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Shared.Slot.MegaWays
{
    /// <summary>
    /// The ways panel on the slot's scene (node megaways_panel, its text ways_text: invented names): shows the
    /// ways count it is given.
    /// </summary>
    public class MegaWaysPanelController
    {
        private const string PanelNodeId = "megaways_panel";
        private const string WaysTextId = "ways_text";

        private readonly ISlotSceneProvider _sceneProvider;

        public MegaWaysPanelController(ISlotSceneProvider sceneProvider)
        {
            _sceneProvider = sceneProvider;
        }

        public void SetWaysValue(string value)
        {
            var text = _sceneProvider.SlotScene?.FindById<ControlNode>(PanelNodeId)?.FindById<BitmapTextNode>(WaysTextId);
            if (text != null)
            {
                text.TextRenderer.Text = value;
            }
        }
    }
}
