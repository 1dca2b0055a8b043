using System.Collections.Generic;
using Evtero.Ext;

namespace Slots.Common.API.Model.Challenges
{
    /// <summary>
    /// The kinds of challenge; the server names each by its value.
    /// </summary>
    public enum ChallengeType
    {
        [Value("daily")] Daily,
        [Value("explorer")] Explorer,
        [Value("power")] Power,
        [Value("master")] Master,
        [Value("power_player")] PowerPlayer,
        [Value("whale")] Whale,
        [Value("big")] Big,
        [Value("mega_big")] MegaBig,
        [Value("powerball")] Powerball,
        [Value("mega_quest")] MegaQuest
    }

    /// <summary>
    /// The group a challenge belongs to: the regular challenge center or one of the featured board games.
    /// </summary>
    public enum ChallengesGroup
    {
        Regular,
        FourElementsInfinityFeaturedGame,
        InfinitySetInStone,
        LornetraFeaturedGame,
        OctopusTreasureFeaturedGame
    }

    /// <summary>
    /// A badge the user won by finishing a challenge.
    /// </summary>
    public class Badge
    {
        public string Name { get; set; }

        public string BadgeUrlMedium { get; set; }

        public string BadgeUrlLarge { get; set; }
    }

    /// <summary>
    /// The server's summary of a finished challenge.
    /// </summary>
    public class ChallengeSummaryResponse
    {
        public bool Finished { get; set; }

        public string Name { get; set; }

        public int MissionsToComplete { get; set; }

        public int CompletedMissions { get; set; }

        public IList<Badge> Badges { get; set; }

        public double Coins { get; set; }

        public long SummaryEndTs { get; set; }
    }
}
