using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Contests.Panels
{
    /// <summary>
    /// The machine's left side interactive panel, as its control factory makes it. No file calls a
    /// member of it; its scene name is invented.
    /// </summary>
    [SceneResource("Contests/LeftSidePanel/leftSideInteractivePanel.object")]
    public class LeftSideInteractivePanelUiControl : UiControl
    {
        public LeftSideInteractivePanelUiControl(AbstractNode root) : base(root)
        {
        }
    }
}
