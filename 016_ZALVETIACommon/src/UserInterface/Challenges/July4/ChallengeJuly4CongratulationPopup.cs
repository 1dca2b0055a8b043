using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Challenges.July4
{
    /// <summary>
    /// The summary of the July 4th (Liberty) chase once it is over: the autumn chase's summary popup in
    /// the July 4th chase's scene.
    /// </summary>
    [SceneResource("ChallengesJuly4/ChallengesJuly4CongratulationPopUp/congratulationsPopup.object")]
    public class ChallengeJuly4CongratulationPopup : AutumnChaseCongratulationPopup
    {
        public ChallengeJuly4CongratulationPopup(ContainerNode root) : base(root)
        {
        }
    }
}
