using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Missions
{
    /// <summary>
    /// The board game's shrinking mission card: the board challenges' card in the game's own
    /// scene (its feature fills the path).
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/MissionPopup/sceneShrinkingCard.object")]
    public class LornetraChallengeShrinkingCard : InfinityChallengeShrinkingCard
    {
        public LornetraChallengeShrinkingCard(AbstractNode node) : base(node)
        {
        }
    }
}
