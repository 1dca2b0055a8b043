using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Complete
{
    /// <summary>
    /// The board complete popup's chest reward: the top panel's collectible holder in the board complete popup's
    /// scene.
    /// </summary>
    [NotUniquePerMoment(2)]
    [DynamicSceneResource("{SetInStone}/BoardCompletePopup/collectibleBenefit.object", default(SceneAspect))]
    public class CompletePopupChestHolderUiControl : BoardGameCollectibleTopPanelRewardUiControl
    {
        public CompletePopupChestHolderUiControl(BoundsLayoutElementNode node) : base(node)
        {
        }
    }
}
