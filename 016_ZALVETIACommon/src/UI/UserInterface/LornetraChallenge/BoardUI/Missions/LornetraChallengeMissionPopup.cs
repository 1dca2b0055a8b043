using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Missions
{
    /// <summary>
    /// The board game's mission popup: the board challenges' mission popup in the game's own
    /// scene (its feature fills the path).
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/MissionPopup/sceneMissionPopup.object")]
    public class LornetraChallengeMissionPopup : InfinityChallengeMissionPopup
    {
        public LornetraChallengeMissionPopup(ContainerNode node, IChallengesImageManager imageManager) : base(node, imageManager)
        {
        }
    }
}
