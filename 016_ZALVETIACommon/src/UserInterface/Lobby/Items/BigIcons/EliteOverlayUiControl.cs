/*
 * Binds the elite overlay scene to a UiControl; unlike its sibling overlays it accepts any
 * AbstractNode root, and adds nothing to base initialisation.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.BigIcons
{
    [SceneResource("Lobby/GeneralBigIcon/sceneElite.object")]
    public class EliteOverlayUiControl : UiControl
    {
        public EliteOverlayUiControl(AbstractNode root) : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
        }
    }
}
