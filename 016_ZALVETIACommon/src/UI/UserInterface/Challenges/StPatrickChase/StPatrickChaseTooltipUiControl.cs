using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's info tooltip: the autumn chase's tooltip (the user's score in each
    /// challenge type) in the St Patrick chase's scene.
    /// </summary>
    [SceneResource("StPatrickChase/StPatrickChasePopup/infoTooltip.object")]
    public class StPatrickChaseTooltipUiControl : AutumnChaseTooltipUiControl
    {
        public StPatrickChaseTooltipUiControl(AbstractNode root) : base(root)
        {
        }
    }
}
