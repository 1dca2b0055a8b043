/*
 * Gift popup with no result value (Unit) that raises GiftButtonClicked and takes a friend count.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Infinity
{
    public interface IInfinityChallengeGiftPopup : IPopupV3<Unit>
    {
        event Action GiftButtonClicked;
        void SetFriendsAmount(int friendsAmount);
    }
}
