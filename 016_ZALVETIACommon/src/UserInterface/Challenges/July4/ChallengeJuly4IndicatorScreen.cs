using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;

namespace ZALVETIA.Common.UserInterface.Challenges.July4
{
    /// <summary>
    /// The July 4th (Liberty) chase's indicator: the chase indicator's form (that of
    /// AutumnChaseIndicatorScreen: states, badge, progress and chest indicator) in its own scene.
    /// </summary>
    [SceneResource("ChallengesJuly4/ChallengeIndicator/sceneIndicators.object")]
    public class ChallengeJuly4IndicatorScreen : AutumnChaseIndicatorScreen
    {
        public ChallengeJuly4IndicatorScreen(ContainerNode node) : base(node)
        {
        }
    }
}
