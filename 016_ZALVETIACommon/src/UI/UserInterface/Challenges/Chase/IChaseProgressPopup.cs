/*
 * Declares the chase progress view, with a bool result, that raises ShowInfoClicked, takes an
 * initial progress gain and later updates it.
 */
using System;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    public interface IChaseProgressPopup : IContentViewWithResult<bool>
    {
        #region Public events

        event Action ShowInfoClicked;

        #endregion

        #region Public functionality

        void Init(int progressGain);

        void UpdateGain(int progressGain);

        #endregion
    }
}
