/*
 * Declares a disposable reward challenge container that reports its achieved-reward count and
 * shown state, takes a navigation executor on initialization, and can disable navigation.
 */
using System;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom
{
    public interface IRewardChallengeContainer : IChallengeContainer, IDisposable
    {
        int CountAchievedRewards { get; }

        bool IsShown { get; }

        void Initialize(INavigationAndLoadingControl rewardNavigationExecutor);

        void DisableNavigation();        
    }
}
