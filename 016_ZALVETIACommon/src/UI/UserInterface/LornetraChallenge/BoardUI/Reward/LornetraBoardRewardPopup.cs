using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Reward
{
    /// <summary>
    /// The board game's reward popup: the board challenges' reward popup in the game's own scene
    /// (its feature fills the path), its background from the scene.
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/RewardPopup/sceneRewardPopup.object")]
    public class LornetraBoardRewardPopup : InfinityChallengeRewardPopup
    {
        public LornetraBoardRewardPopup(ContainerNode node) : base(node)
        {
        }
    }
}
