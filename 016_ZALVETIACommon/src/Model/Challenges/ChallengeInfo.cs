using System;
using System.Collections.Generic;
using Slots.Common.API.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Bar.Benefit;

namespace ZALVETIA.Common.Model.Challenges
{
    /// <summary>
    /// One challenge as the lobby shows it: its missions, what finishing it gives and the time left.
    /// </summary>
    public class ChallengeInfo
    {
        public int ChallengeId { get; set; }

        public string Name { get; set; }

        public ChallengeType Type { get; set; }

        public List<ChallengeMission> Mission { get; set; } = new List<ChallengeMission>();

        public int MissionsToComplete { get; set; }

        public int CompletedMissions { get; set; }

        public bool IsCompleted => MissionsToComplete > 0 && CompletedMissions >= MissionsToComplete;

        /// <summary>
        /// Seconds it took to finish the challenge; 0 while it runs.
        /// </summary>
        public long CompletedTime { get; set; }

        /// <summary>
        /// The time left to finish the challenge; null where it has no end.
        /// </summary>
        public TimeSpan? DateRemaining { get; set; }

        public ChallengeReward Reward { get; set; } = new ChallengeReward();

        /// <summary>
        /// The user's scores in the challenges a chase counts.
        /// </summary>
        public IList<ChallengeScoresData> ScoresData { get; set; } = new List<ChallengeScoresData>();
    }

    /// <summary>
    /// What finishing a challenge or a mission gives.
    /// </summary>
    public class ChallengeReward
    {
        public double Coins { get; set; }

        public double LegacyPoint { get; set; }

        /// <summary>
        /// The coins are this many times the base reward; 0 where no promotion applies.
        /// </summary>
        public double PromoMultiplier { get; set; }

        public string BadgeUrlMedium { get; set; }

        public string BadgeUrlLarge { get; set; }

        public BarBenefitStatus BarReward { get; set; }

        /// <summary>
        /// The album chest that finishing the challenge gives; null where it gives none.
        /// </summary>
        public Slots.Common.API.Model.Collectibles.ChestInfo ChestInfo { get; set; }
    }

    /// <summary>
    /// A user's score in one challenge, as a chase counts it.
    /// </summary>
    public class ChallengeScoresData
    {
        public ChallengeType Type { get; set; }

        public double Score { get; set; }
    }
}
