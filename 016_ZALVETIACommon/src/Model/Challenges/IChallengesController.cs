using System;
using System.Collections.Generic;
using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.Model.Challenges
{
    /// <summary>
    /// The challenges feature as the challenge center sees it: its data, its screens, and news of
    /// changes to the challenges.
    /// </summary>
    public interface IChallengesController
    {
        IChallengesDataProvider ChallengesDataProvider { get; }

        IChallengesScreenManager ChallengesScreenManager { get; }

        event Action ChallengeInfoUpdated;
    }

    /// <summary>
    /// The user's challenges.
    /// </summary>
    public interface IChallengesDataProvider
    {
        /// <summary>
        /// The quest (the challenges' daily set) is done.
        /// </summary>
        bool IsQuestComplete { get; }

        IReadOnlyDictionary<ChallengeType, ChallengeInfo> GetAvailableChallengesByGroup(ChallengesGroup group);
    }
}
