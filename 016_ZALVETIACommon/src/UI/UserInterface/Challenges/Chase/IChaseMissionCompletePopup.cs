/*
 * Declares the mission complete content view, with a bool result, filled with mission index, coins
 * and chest type id, and raising ShowInfoClicked.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    public interface IChaseMissionCompletePopup : IContentViewWithResult<bool>
    {
        #region Public events

        event Action ShowInfoClicked;

        #endregion

        #region Public functionality

        void InitReward(int missionIndex, double coins, int chestTypeId);

        #endregion
    }
}
