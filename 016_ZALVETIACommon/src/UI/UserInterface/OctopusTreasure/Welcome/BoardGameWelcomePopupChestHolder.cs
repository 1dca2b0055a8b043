using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Welcome
{
    /// <summary>
    /// The welcome popup's chest reward: the top panel's collectible holder in the welcome popup's
    /// scene.
    /// </summary>
    [NotUniquePerMoment(2)]
    [DynamicSceneResource("{SetInStone}/WelcomePopup/collectibleBenefit.object", default(SceneAspect))]
    public class BoardGameWelcomePopupChestHolder : BoardGameCollectibleTopPanelRewardUiControl
    {
        public BoardGameWelcomePopupChestHolder(BoundsLayoutElementNode node) : base(node)
        {
        }
    }
}
