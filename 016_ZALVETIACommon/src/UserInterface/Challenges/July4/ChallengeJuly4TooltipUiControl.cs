using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Challenges.July4
{
    /// <summary>
    /// The July 4th (Liberty) chase's info tooltip: the autumn chase's tooltip (the user's score in each
    /// challenge type) in the July 4th chase's scene.
    /// </summary>
    [SceneResource("ChallengesJuly4/ChallengesJuly4Popup/infoTooltip.object")]
    public class ChallengeJuly4TooltipUiControl : AutumnChaseTooltipUiControl
    {
        public ChallengeJuly4TooltipUiControl(AbstractNode root) : base(root)
        {
        }
    }
}
