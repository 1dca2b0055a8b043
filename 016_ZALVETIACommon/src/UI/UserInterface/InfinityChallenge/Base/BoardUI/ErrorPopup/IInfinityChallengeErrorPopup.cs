/*
 * Error popup with no result value, filled with the challenge name.
 */
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.ErrorPopup
{
    public interface IInfinityChallengeErrorPopup : IPopupV3<Unit>
    {
        void InitializeInfo(string challengeName);
    }
}
