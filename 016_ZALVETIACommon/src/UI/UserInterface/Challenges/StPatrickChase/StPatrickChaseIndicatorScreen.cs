using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's indicator: the chase indicator's form (that of
    /// AutumnChaseIndicatorScreen: states, badge, progress and chest indicator) in its own scene.
    /// </summary>
    [SceneResource("StPatrickChase/ChallengeIndicator/sceneIndicators.object")]
    public class StPatrickChaseIndicatorScreen : AutumnChaseIndicatorScreen
    {
        public StPatrickChaseIndicatorScreen(ContainerNode node) : base(node)
        {
        }
    }
}
