/*
 * Declares the challenges center popup with a Unit result, with awaitable setup from a controller,
 * a group and a source, and tab selection by ChallengeType.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Slots.Common.API.Model.Challenges;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengesCenterPopup : IPopupV3<Evtero.Unit>
    {
        Task InitializeData(IChallengesController challengesController, ChallengesGroup challengesGroup, ChallengeCenterSource source);
        void SetActiveTab(ChallengeType challengeType);
    }
}
