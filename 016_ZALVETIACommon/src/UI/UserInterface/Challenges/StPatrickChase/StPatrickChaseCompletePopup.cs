using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// The St Patrick chase's complete popup: the plain one in the chase's scene.
    /// </summary>
    [SceneResource("StPatrickChase/ChallengeComplete/sceneChallengeComplete.object")]
    public class StPatrickChaseCompletePopup : ChallengeCompletePopup
    {
        public StPatrickChaseCompletePopup(ContainerNode root) : base(root)
        {
        }
    }
}
