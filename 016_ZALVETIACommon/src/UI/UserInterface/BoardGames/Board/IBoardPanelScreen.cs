/*
 * Declares the Infinity Challenge board panel, a content view whose result is
 * InfinityChallengeBoardCloseParams, bound by the alias to the type in the BoardUI namespace. It
 * is set up through awaited InitializeAsync and InitializeRewardAsync calls, then drives the skip
 * mission card count, the skip tooltip, three buy skip card states and that card's price.
 */
using Evtero.Scene.V3;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using Slots.Common.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common.Navigation;
using InfinityChallengeBoardCloseParams = ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.InfinityChallengeBoardCloseParams;

namespace ZALVETIA.Common.UI.UserInterface.BoardGames.Board
{
    public interface IBoardPanelScreen : IContentViewWithResult<InfinityChallengeBoardCloseParams>
    {
        #region Public functionality

        /// <summary>
        /// isGrandReward defaults to false, so callers pass it only for the grand reward.
        /// </summary>
        Task InitializeRewardAsync(InfinityReward infinityReward, List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls, bool isGrandReward = false);

        Task InitializeAsync(InfinityChallengeBoardPanelScreenParams initParams);
        
        void UpdateSkipMissionCardsCount(int cardsCount);
        
        void ShowSkipTooltip(bool show);

        void BuySkipCardRegularState();

        void BuySkipCardDefaultState();

        void BuySkipCardSaleState();

        void UpdateBuySkipCardPrice(double price);
        
        #endregion
    }
}
