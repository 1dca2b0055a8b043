using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's mission-complete popup: the chase's mission-complete form (that of AutumnChaseMissionCompletePopup) in its own scene.
    /// </summary>
    [SceneResource("StPatrickChase/AwesomePopup/sceneStPatrickPopUp.object")]
    public class StPatrickChaseMissionCompletePopup : AutumnChaseMissionCompletePopup
    {
        public StPatrickChaseMissionCompletePopup(ContainerNode root) : base(root)
        {
        }
    }
}
