using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.MissionComplete;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Missions
{
    /// <summary>
    /// The board game's mission complete popup: the board challenges' popup in the game's own
    /// scene (its feature fills the path).
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/CompleteMissionPopup/sceneCompleteMissionPopup.object")]
    public class LornetraChallengeMissionCompletePopup : InfinityChallengeCompleteMissionPopup
    {
        public LornetraChallengeMissionCompletePopup(ContainerNode node) : base(node)
        {
        }
    }
}
