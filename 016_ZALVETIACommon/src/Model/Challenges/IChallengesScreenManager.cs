/*
 * Declares how to show the challenges center popup, fetch its screen or a buttons item for a
 * group, and dispose the screen. ChallengeCenterSource tells whether the request comes from the
 * lobby or from a machine.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Challenges;
using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.Model.Challenges
{
    public interface IChallengesScreenManager
    {
        Task ShowChallengesCenterPopupAsync(ChallengesGroup challengesGroup, ChallengeType challengeType, ChallengeCenterSource source);
        Task<IChallengesCenterScreen> GetChallengesCenterScreenAsync(ChallengesGroup challengesGroup, ChallengeCenterSource source, bool isNeedShowOverlay);
        Task<IChallengeCenterButtonsItem> GetButtonsItem(ChallengesGroup challengesGroup, ButtonType type);
        void DisposeChallengesCenterScreen();
    }

    public enum ChallengeCenterSource
    {
        Lobby,
        Machine
    }
}
