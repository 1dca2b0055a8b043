/*
 * Reads chase progress and goal as the highest value among a challenge's missions, or 0 when there
 * are none.
 */
using System.Linq;
using ZALVETIA.Common.Model.Challenges;
using JetBrains.Annotations;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    public static class ChallengeChaseExtensions
    {
        /// <summary>
        /// Progress values 3 and 7 give 7, not their sum 10.
        /// </summary>
        public static double GetChaseProgress([CanBeNull] this ChallengeInfo challengeInfo) => challengeInfo?.Mission?.OrderByDescending(t => t.Progress).FirstOrDefault()?.Progress ?? 0;
        public static double GetChaseGoal([CanBeNull] this ChallengeInfo challengeInfo) => challengeInfo?.Mission?.OrderByDescending(t => t.Value).FirstOrDefault()?.Value ?? 0;
    }
}
