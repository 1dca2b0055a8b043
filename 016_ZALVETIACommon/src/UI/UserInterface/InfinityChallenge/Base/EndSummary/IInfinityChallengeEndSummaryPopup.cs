/*
 * Declares a popup contract with a Unit result whose setup method, InitializeData, takes a
 * SummaryInfo value.
 */
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Evtero;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.EndSummary
{
    public interface IInfinityChallengeEndSummaryPopup : IPopupV3<Unit>
    {
        void InitializeData(SummaryInfo summaryInfo);
    }
}
