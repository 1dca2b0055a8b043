/*
 * Binds the download-icon overlay scene to a UiControl over a ContainerNode root; it finds no
 * child nodes and adds nothing to the base initialisation.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.BigIcons
{
    [SceneResource("Lobby/GeneralBigIcon/sceneDownloadIcon.object")]
    public class DownloadIconOverlayUiControl : UiControl
    {
        public DownloadIconOverlayUiControl(ContainerNode root) : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
        }
    }
}
