using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase
{
    /// <summary>
    /// The Pink Panther chase's complete popup in the scene of the variant's base path (regular or Valentine).
    /// </summary>
    [DynamicSceneResource("{PinkPantherChase}/ChallengeComplete/sceneChallengeComplete.object")]
    public class PinkPantherChaseCompletePopup : ChallengeCompletePopup
    {
        public PinkPantherChaseCompletePopup(ContainerNode root) : base(root)
        {
        }
    }
}
