/*
 * Reward popup with no result value that raises collect, claim, start, info and back events and
 * closes through ClosePopup.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward
{
    public interface IInfinityChallengeRewardPopup : IPopupV3<Unit>
    {
        event Action CollectClicked;
        event Action ClaimClicked;
        event Action StartClicked;
        event Action InfoClicked;
        event Action BackClicked;
        
        void ClosePopup();
    }
}
