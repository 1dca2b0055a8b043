using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's top panel, for its popup's TopPanelHolder.
    /// </summary>
    [SceneResource("StPatrickChase/StPatrickChasePopup/topPanel.object")]
    public class StPatrickChaseTopPanelUiControl : ChallengeChaseTopPanelUiControlBase
    {
        public StPatrickChaseTopPanelUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }
    }
}
