/*
 * Declares the chase summary popup, a popup with a bool result, filled from one ChallengeSummary.
 */
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common.Navigation;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    public interface IChallengeChaseSummaryPopup : IPopupV3<bool>
    {
        #region Public functionality

        void InitializeData(ChallengeSummary summary);

        #endregion
    }
}
