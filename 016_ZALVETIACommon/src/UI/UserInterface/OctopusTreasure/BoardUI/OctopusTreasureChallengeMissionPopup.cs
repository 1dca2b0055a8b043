using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
    /// <summary>
    /// The octopus treasure's (and set in stone's) mission popup: the board challenges' mission
    /// popup in the game's own scene (its feature fills the path).
    /// </summary>
    [DynamicSceneResource("{OctopusTreasure}/MissionPopup/sceneMissionPopup.object")]
    public class OctopusTreasureChallengeMissionPopup : InfinityChallengeMissionPopup
    {
        public OctopusTreasureChallengeMissionPopup(ContainerNode node, IChallengesImageManager imageManager) : base(node, imageManager)
        {
        }
    }
}
