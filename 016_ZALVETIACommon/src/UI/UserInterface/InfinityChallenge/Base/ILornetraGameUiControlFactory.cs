/*
 * Every member returns a Task and adds to the inherited base creators. Reward pieces come in
 * parallel sets for the welcome popup, the complete popup and the top panel: chest rewards by
 * chest type id and ace card count, coins as an already formatted string, bar points by amount,
 * and separators. The other members create the popups, the dice control, spot items, the panel
 * screen, the holy water wheel screen and the main character.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.BoardGames;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Lornetra;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.HolyWater;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Dices;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
    /// <summary>
    /// Adds the Lornetra game parts to the base board factory, such as rewards, dice and characters.
    /// </summary>
    public interface ILornetraGameUiControlFactory: IBoardChallengeGameUiControlFactory
    {
        Task<LayoutElementUiControl> WelcomeBoardPopupChestRewardAsync(int chestTypeId, int aceCardCount);
        
        /// <summary>
        /// Coins arrive as a formatted string, so the caller formats the amount before this call.
        /// </summary>
        Task<TextLayoutElementUiControl> WelcomeBoardPopupCoinsRewardAsync(string formattedCoinsReward);

        Task<LayoutElementUiControl> WelcomePopupBarPointsRewardAsync(int amount);

        Task<IBoardGameWelcomePopup> WelcomeBoardPopupAsync();

        Task<LayoutElementUiControl> CompleteBoardPopupChestRewardAsync(int chestTypeId, int aceCardCount);
        
        Task<TextLayoutElementUiControl> CompleteBoardPopupCoinsRewardAsync(string formattedCoinsReward);
        
        Task<DicesUiControl> DicesControlAsync();

        /// <summary>
        /// CollectibleSpotItemAsync and BoardSpotItemAsync both return a plain UiControl, one keyed
        /// by chest type and ace card count and the other by spin option.
        /// </summary>
        Task<UiControl> CollectibleSpotItemAsync(int chestTypeId, int aceCardCount);
        
        Task<UiControl> BoardSpotItemAsync(InfinityChallengeSpinOption spinOption);

        Task<BoardGamePanelScreenBase> BoardGameBoardPanelScreenAsync();

        /// <summary>
        /// Takes a scene name string.
        /// </summary>
        Task<HolyWaterWheelScreen> HolyWaterWheelScreenAsync(string sceneName);

        Task<LornetraCharacter> MainCharacterAsync();

        Task<LayoutElementUiControl> TopPanelRewardSeparatorAsync();
        
        Task<LayoutElementUiControl> WelcomePopupRewardSeparatorAsync();

        Task<LayoutElementUiControl> CompletePopupRewardSeparatorAsync();
        Task<LayoutElementUiControl> CompletePopupBarPointsRewardAsync(int amount);
        
        Task<LayoutElementUiControl> CollectibleTopPanelItemAsync(int chestTypeId, int aceCardCount);

        Task<LayoutElementUiControl> TopPanelBarPointsRewardAsync(int amount);
        Task<BoardGameCoinsTopPanelRewardUiControl> CoinsTopPanelItemAsync();
        /// <summary>
        /// Returns the base IBoardGameCompletePopup, not the infinity challenge variant.
        /// </summary>
        Task<IBoardGameCompletePopup> BoardGameBoardCompletePopupAsync();
    }
}
