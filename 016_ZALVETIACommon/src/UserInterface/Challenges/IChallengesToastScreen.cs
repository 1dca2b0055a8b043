/*
 * Declares a toast screen set from a challenge name and a mission, shown by awaiting ShowToaster,
 * with an IsHidden event.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengesToastScreen: IScreen
    {
        event Action IsHidden;

        void Initialize(string challengeName, ChallengeMission mission);

        Task ShowToaster();
    }
}
