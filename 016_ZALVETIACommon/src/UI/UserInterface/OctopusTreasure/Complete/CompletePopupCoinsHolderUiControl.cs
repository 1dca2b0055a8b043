using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Complete
{
    /// <summary>
    /// The board complete popup's coins reward: the top panel's coins in the board complete popup's scene.
    /// </summary>
    [NotUniquePerMoment(2)]
    [DynamicSceneResource("{SetInStone}/BoardCompletePopup/coins.object", default(SceneAspect))]
    public class CompletePopupCoinsHolderUiControl : BoardGameCoinsTopPanelRewardUiControl
    {
        public CompletePopupCoinsHolderUiControl(TextLayoutElementNode node) : base(node)
        {
        }
    }
}
