/*
 * Extends the board factory with infinity challenge parts: the welcome board popup, a wheel item
 * sized by segment count, a map location item, the board panel screen and a spot item chosen by
 * spin option. Each member returns a Task to await. The base creators remain available through
 * IBoardChallengeGameUiControlFactory.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.WelcomeBoard;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map.Location;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
    public interface IInfinityChallengeUiControlFactory: IBoardChallengeGameUiControlFactory
    {
        Task<IInfinityChallengeWelcomeBoardPopup> WelcomeBoardPopupAsync();
        
        Task<InfinityChallengeWheelUiControlBase> InfinityChallengeWheelItemAsync(int segmentCount);

        Task<ILocationUiControl> InfinityLocationItemAsync();

        Task<IInfinityChallengeBoardPanelScreen> InfinityChallengeBoardPanelScreenAsync();
        Task<IBoardGameSpotItem> InfinityChallengeBoardSpotItemAsync(InfinityChallengeSpinOption spinOption);
    }
}
