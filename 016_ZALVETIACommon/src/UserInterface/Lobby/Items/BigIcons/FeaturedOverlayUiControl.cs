/*
 * Binds the featured overlay scene to a UiControl over a ContainerNode root, with no child lookups
 * or behaviour beyond base initialisation.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.BigIcons
{
    [SceneResource("Lobby/GeneralBigIcon/sceneFeatured.object")]
    public class FeaturedOverlayUiControl : UiControl
    {
        public FeaturedOverlayUiControl(ContainerNode root) : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
        }
    }
}
