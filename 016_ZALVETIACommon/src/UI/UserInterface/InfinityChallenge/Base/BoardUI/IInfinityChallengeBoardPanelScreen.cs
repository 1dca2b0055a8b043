/*
 * Infinity challenge board panel screen: a popup closing with InfinityChallengeBoardCloseParams
 * that also implements IBoardPanelScreen. The owner subscribes to its button events, passes the
 * board and wheel nodes to InitializeHolders, and then drives the wheel, value, toaster, tooltip
 * and button states. SetUserProgress and the wheel and value show and hide calls return Tasks that
 * the caller can await.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI
{
    public interface IInfinityChallengeBoardPanelScreen
        : IPopupV3<InfinityChallengeBoardCloseParams>, IBoardPanelScreen
    {
        event Action MapButtonClicked;
        event Action SpinButtonClicked;
        event Action StopButtonClicked;
        event Action TutorialButtonClicked;
        event Action CloseButtonClicked;
        event Action BuySkipCardClicked;

        AbstractNode Node { get; }
        int StepNumber { set; }

        int PlayersPercentage { set; }
      
        /// <summary>
        /// Takes the remaining count first and the initial count second.
        /// </summary>
        Task SetUserProgress(int remaining, int initial);

        /// <summary>
        /// Takes the promo end time and a double multiplier.
        /// </summary>
        void UpdateMultiplierPromoTimer(DateTime endTime, double multiplier);
        
        void InitializeHolders(
            AbstractNode boardNode,
            AbstractNode wheelNode);

        Task ShowWheelAsync();
        void ShowArrow(int remainSpots);

        Task HideWheelAsync();

        Task HideValueAsync();
        /// <summary>
        /// ShowValueAsync and UpdateWheelValue both pick the wheel value by segmentId.
        /// </summary>
        Task ShowValueAsync(
            int segmentId);
      
        void UpdateWheelValue(
           int segmentId);

        void ActiveRotateWheelState();
       
        void ActiveStopWheelState();
       
        void ShowToaster();
    
        void HideToaster();

        void DisabledSpinTooltipOff();
        
        void DisabledSpinTooltipOn();

        void SpinButtonDis();
        
        void SpinButtonUp();

        void SpinStatesFinished();

        void SpinStatesGotReward();
        
        void SpinStatesTh();

        void SpinStatesSt();

        void SpinStatesNd();

        void SpinStatesRd();
        
        void GetToFinishArrowOff();
       
        void StopButtonUp();

        void StopButtonDis();

        /// <summary>
        /// DisableAllButton and EnableAllButton act on all buttons together, beside the separate
        /// Spin and Stop button state calls.
        /// </summary>
        void DisableAllButton();

        void EnableAllButton();
        Task ShowValueAnimation();
    }
}
