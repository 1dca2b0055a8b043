/*
 * Base factory for board challenge UI. It asynchronously creates the map, board, reward, mission,
 * avatar, indicator, tutorial, error, purchase, benefit and transition controls.
 * CreateAndInitializeAsync is the generic path for any UiControl type. SetRemoteAssetsId is the
 * only member that returns void.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Benefits;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardTransitionPopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.ErrorPopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.MissionComplete;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.SkipCardPurchasePopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Character;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using InfinityChallengeBoardType = ZALVETIA.Common.Model.Challenges.Infinity.InfinityChallengeBoardType;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
    public interface IBoardChallengeGameUiControlFactory
    {
        /// <summary>
        /// T must derive from UiControl, and attributeValues is a params array, so callers may pass
        /// zero or more values of any type.
        /// </summary>
        Task<T> CreateAndInitializeAsync<T>(params object[] attributeValues) where T : UiControl;

        void SetRemoteAssetsId(int assetsId);
        
        Task<IInfinityChallengeMapScreen> InfinityChallengeMapScreenAsync();
        
        /// <summary>
        /// The board type is the model InfinityChallengeBoardType, fixed by the using alias.
        /// </summary>
        Task<IInfinityChallengeBoardUiControl> InfinityChallengeBoardScreenAsync(InfinityChallengeBoardType boardType);

        /// <summary>
        /// Takes a double reward, the spin option and the reward type.
        /// </summary>
        Task<IInfinityChallengeRewardPopup> InfinityChallengeRewardPopupAsync(
            double reward, 
            InfinityChallengeSpinOption spinOption, 
            InfinityChallengeRewardType rewardType);

        /// <summary>
        /// The same BoardReward type feeds both the board complete popup and the tutorial popup.
        /// </summary>
        Task<IInfinityChallengeBoardCompletePopup> InfinityChallengeBoardCompletePopupAsync(BoardReward reward);
        Task<IInfinityChallengeMissionPopup> InfinityChallengeMissionPopupAsync();
        Task<IInfinityChallengeShrinkingCard> InfinityChallengeShrinkingCardAsync();
        Task<ICharacter> BoardUserAvatarAsync(string avatarId, string userSnId);
        /// <summary>
        /// Uses the model ChallengeInfo by its full name, together with an IndicatorMode.
        /// </summary>
        Task<IChallengesIndicatorScreen> InfinityChallengeIndicatorScreenAsync(ZALVETIA.Common.Model.Challenges.ChallengeInfo challengeInfo, IndicatorMode indicatorMode);
        Task<IInfinityChallengeTutorialPopup> InfinityChallengeTutorialPopupAsync(BoardReward reward);
        
        /// <summary>
        /// Returns the tutorial control directly, not a Task, so callers do not await it, and index
        /// selects the item.
        /// </summary>
        IInfinityChallengeTutorialUiControl InfinityChallengeTutorialItemAsync(int index);

        Task<IInfinityChallengeErrorPopup> InfinityChallengeErrorPopupAsync();
        Task<ISkipCardPurchasePopup> SkipCardPurchasePopupAsync();
        /// <summary>
        /// Returns the InfinityChallengeCompleteMissionPopupBase class rather than an interface.
        /// </summary>
        Task<InfinityChallengeCompleteMissionPopupBase> InfinityChallengeCompleteMissionPopupAsync();
        Task<IPopupBenefitUiControl> PopupBenefitUiControlAsync();
        Task<BoardGameTransitionScreen> TransitionScreenAsync();
    }
}
