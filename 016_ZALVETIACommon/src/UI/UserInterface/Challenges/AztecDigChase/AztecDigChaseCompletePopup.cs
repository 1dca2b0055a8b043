using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    /// <summary>
    /// The Aztec dig chase's complete popup: the plain one in the chase's scene.
    /// </summary>
    [SceneResource("AztecDig/ChallengeComplete/sceneChallengeComplete.object")]
    public class AztecDigChaseCompletePopup : ChallengeCompletePopup
    {
        public AztecDigChaseCompletePopup(ContainerNode root) : base(root)
        {
        }
    }
}
