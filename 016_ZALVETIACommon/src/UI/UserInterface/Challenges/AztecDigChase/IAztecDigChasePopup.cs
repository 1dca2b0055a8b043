/*
 * Extends the challenge chase popup with two awaitable events, one carrying a completed milestone
 * mission and one the completed challenge.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    public interface IAztecDigChasePopup : IChallengeChasePopup
    {
        /// <summary>
        /// Invoking a Func event with several handlers returns only the last handler's Task.
        /// </summary>
        event Func<ChallengeMission, Task> MilestoneComplete;
        event Func<ChallengeInfo, Task> ChallengeComplete;
    }
}
