/*
 * Adds a benefit holder, benefit or coins reward states, BoardReward data and an awaited coins
 * collect video.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete
{
    public interface IInfinityChallengeBoardCompletePopup : IBoardGameCompletePopup
    {
        ContainerNode BenefitHolder { get; }

        void RewardWithBenefitState();
        void RewardCoinsState();
        
        void InitializeData(BoardReward reward);

        Task CoinsCollectVideo_ShowAsync();
    }
}
