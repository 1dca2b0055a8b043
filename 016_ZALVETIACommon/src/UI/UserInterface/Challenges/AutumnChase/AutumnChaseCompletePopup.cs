using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase
{
    /// <summary>
    /// The autumn chase's complete popup: the plain one in the chase's scene.
    /// </summary>
    [SceneResource("AutumnChase/ChallengeComplete/sceneChallengeComplete.object")]
    public class AutumnChaseCompletePopup : ChallengeCompletePopup
    {
        public AutumnChaseCompletePopup(ContainerNode root) : base(root)
        {
        }
    }
}
