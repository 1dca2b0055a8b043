using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.BoardGames;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.WelcomeBoard;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Welcome
{
    /// <summary>
    /// The board games' welcome popup: the board challenges' welcome popup in the game's own scene
    /// (its feature fills the path), the rewards its factory makes put on its reward line.
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/WelcomePopup/sceneWelcomePopup.object")]
    public class BoardGameWelcomePopup : InfinityChallengeWelcomeBoardPopup, IBoardGameWelcomePopup
    {
        public BoardGameWelcomePopup(ContainerNode node) : base(node)
        {
        }

        public bool IsRewardLineEmpty => _benefitHolder.Children.Count == 0;

        /// <summary>
        /// The game's welcome, not a board's: no board's name shows.
        /// </summary>
        public void SetCommonTitle()
        {
            _boardNameTxt.TextRenderer.Text = string.Empty;
        }

        public void AttachBenefit(AbstractNode benefit)
        {
            _benefitHolder.AddChild(benefit);
            RewardLine_Benefit();
        }
    }
}
