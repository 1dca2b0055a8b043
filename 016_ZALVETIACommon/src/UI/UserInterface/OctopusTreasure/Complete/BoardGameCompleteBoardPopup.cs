using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Complete
{
    /// <summary>
    /// The board games' board complete popup: the board challenges' popup in the game's own scene
    /// (its feature fills the path).
    /// </summary>
    [DynamicSceneResource("{OctopusTreasure}/BoardCompletePopup/sceneBoardCompletePopup.object")]
    public class BoardGameCompleteBoardPopup : InfinityChallengeBoardCompletePopup
    {
        public BoardGameCompleteBoardPopup(ContainerNode node) : base(node)
        {
        }
    }
}
