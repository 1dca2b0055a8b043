using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Welcome
{
    /// <summary>
    /// The welcome popup's coins reward: the top panel's coins in the welcome popup's scene.
    /// </summary>
    [NotUniquePerMoment(2)]
    [DynamicSceneResource("{SetInStone}/WelcomePopup/coins.object", default(SceneAspect))]
    public class BoardGameWelcomePopupCoinsHolder : BoardGameCoinsTopPanelRewardUiControl
    {
        public BoardGameWelcomePopupCoinsHolder(TextLayoutElementNode node) : base(node)
        {
        }
    }
}
