using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Contests.Panels
{
    /// <summary>
    /// The left side panel's button that switches between its features, as the panel's control
    /// factory makes it. No file calls a member of it; its scene name is invented.
    /// </summary>
    [SceneResource("Contests/LeftSidePanel/featuresSwitchButton.object")]
    public class LeftSidePanelFeaturesSwitchButton : UiControl
    {
        public LeftSidePanelFeaturesSwitchButton(AbstractNode root) : base(root)
        {
        }
    }
}
