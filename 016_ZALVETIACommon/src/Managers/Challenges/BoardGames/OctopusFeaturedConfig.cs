/*
 * Holds the fixed identifiers for one board-game challenge behind IBoardGameFeaturedConfig: game
 * type, feature flag, asset bundles, challenge group, display name and ordered boards. All values
 * are constants, so the class has no state to set up.
 */
namespace ZALVETIA.Common.Managers.Challenges.BoardGames
{
    using ZALVETIA.Common.Model.Challenges.Infinity;
    using Slots.Common.FeatureChecker;
    using Slots.Common.RemoteResource.Assets.Model;
    using System.Collections.ObjectModel;
    using Slots.Common.API.Model.Challenges;

    public class OctopusFeaturedConfig : IBoardGameFeaturedConfig
    {
        public InfinityChallengeGameType GameType
        {
            get { return InfinityChallengeGameType.OctopusTreasure; }
        }

        public FeatureType FeatureType
        {
            get { return FeatureType.OctopusTreasureFeaturedGame; }
        }

        public RemoteAssetsType RemoteAssetsType
        {
            get { return RemoteAssetsType.OctopusTreasureFeaturedGame; }
        }

        /// <summary>
        /// Points at the shared Infinity common asset set, while RemoteAssetsType names this game's
        /// own bundle.
        /// </summary>
        public RemoteAssetsType InfinityCommonAssets
        {
            get { return RemoteAssetsType.InfinityChallengeCommonAssets; }
        }

        public ChallengesGroup ChallengesGroup
        {
            get { return ChallengesGroup.OctopusTreasureFeaturedGame; }
        }

        public string ChallengeName
        {
            get { return "Octopus Treasure"; }
        }

        /// <summary>
        /// Each read allocates a new read-only list. This game has seven boards, from
        /// OctopusTreasureFirst to OctopusTreasureSeventh, one more than the six in the other
        /// configs here.
        /// </summary>
        public ReadOnlyCollection<InfinityChallengeBoardType> BoardTypesCollection
        {
            get
            {
                return new ReadOnlyCollection<InfinityChallengeBoardType>(new[]
                {
                    InfinityChallengeBoardType.OctopusTreasureFirst,
                    InfinityChallengeBoardType.OctopusTreasureSecond,
                    InfinityChallengeBoardType.OctopusTreasureThird,
                    InfinityChallengeBoardType.OctopusTreasureFourth,
                    InfinityChallengeBoardType.OctopusTreasureFifth,
                    InfinityChallengeBoardType.OctopusTreasureSixth,
                    InfinityChallengeBoardType.OctopusTreasureSeventh
                });
            }
        }
    }
}
