/*
 * Declares the super bonus wheel screen, a content view that closes with a unit result. It raises
 * events for each player action (play, collect, spin again, spin now, no thanks, close, info,
 * cancel) and for the ball stopping. The caller moves it between purchase, one-minute delay,
 * spin-again, recovery and spin-now states, and stops the ball in normal, respin or golden form.
 * FinishWithSegment hands over the win info.
 */
using System;
using ZALVETIA.Common.Model.SuperBonus;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UserInterface.SuperBonus
{
    public interface ISuperBonusScreen : IContentViewWithResult<Unit>
    {
        event Action Canceled;

        event Action PlayClicked;

        event Action CollectClicked;

        event Action SpinAgainClicked;

        event Action NoThanksClicked;

        event Action SpinNowClicked;

        event Action CloseClicked;

        event Action BallStopped;

        event Action InfoButtonClicked;

        bool IsGoldenWheelMode { get; set; }
        
        bool BibIndicatorVisible { set; } 
        
        MaxWedgesData MaxWedgesData { get; set; }

        /// <summary>
        /// ReelSectors has no setter here; NotifyNewSectorsAsync is the only awaitable member.
        /// </summary>
        ReelSector[] ReelSectors { get; }

        System.Threading.Tasks.Task NotifyNewSectorsAsync();

        void HideBallAndGlow();

        /// <summary>
        /// maxWin and sbrPrice are both passed as doubles, so the screen receives no currency type.
        /// </summary>
        void GoToSBRPurchaseState(double maxWin, double sbrPrice);

        void FinishWithSegment(SuperBonusWinInfo winInfo);

        void GoToOneMinuteDelayState();

        void GoToSpinAgainShowState();

        void GoToSBRecoveryState();

        void GoToSuperBonusSpinNowState();

        void StopBallNormal();

        void StopBallRespin();

        void StopBallGolden();

        void ShowInformationalTooltip();

        void ReSubscribeInfoButtonClick();        
    }
}
