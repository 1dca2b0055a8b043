using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase
{
    /// <summary>
    /// The Pink Panther chase's info tooltip (regular or Valentine, by the base path its
    /// controller is given): the autumn chase's tooltip (the user's score in each challenge type)
    /// in the Pink Panther chase's scene.
    /// </summary>
    [DynamicSceneResource("{PinkPantherChase}/PinkPantherChasePopup/infoTooltip.object")]
    public class PinkPantherChaseTooltipUiControl : AutumnChaseTooltipUiControl
    {
        public PinkPantherChaseTooltipUiControl(AbstractNode root) : base(root)
        {
        }
    }
}
