using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.SlotUi.Footer.Landscape;

namespace Slots.Common.SlotUi.Footer.Portrait
{
    /// <summary>The footer of a portrait slot: the landscape footer's nodes in a scene of its own.</summary>
    [SceneResource("Footer/Portrait/sceneFooter.object")]
    public class FooterPortraitUiControl : FooterUiControl
    {
        public FooterPortraitUiControl(ContainerNode root) : base(root)
        {
        }
    }
}
