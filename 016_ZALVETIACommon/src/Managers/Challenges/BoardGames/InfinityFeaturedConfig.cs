/*
 * Supplies the fixed identifiers for one board-game challenge through IBoardGameFeaturedConfig:
 * game type, feature flag, remote asset bundles, challenge group, display name and the ordered
 * list of its boards. Every property returns a constant and the class keeps no fields, so any two
 * instances give the same answers.
 */
namespace ZALVETIA.Common.Managers.Challenges.BoardGames
{
    using System.Collections.ObjectModel;
    using ZALVETIA.Common.Model.Challenges.Infinity;
    using Slots.Common.FeatureChecker;
    using Slots.Common.RemoteResource.Assets.Model;
    using Slots.Common.API.Model.Challenges;

    public class InfinityFeaturedConfig : IBoardGameFeaturedConfig
    {
        public InfinityChallengeGameType GameType
        {
            get { return InfinityChallengeGameType.FourElementsInfinity; }
        }

        public FeatureType FeatureType
        {
            get { return FeatureType.FourElementsInfinityFeaturedGame; }
        }

        public RemoteAssetsType RemoteAssetsType
        {
            get { return RemoteAssetsType.FourElementsInfinityFeaturedGame; }
        }

        /// <summary>
        /// Unlike RemoteAssetsType, this returns the shared Infinity challenge asset set rather
        /// than one specific to this game.
        /// </summary>
        public RemoteAssetsType InfinityCommonAssets
        {
            get { return RemoteAssetsType.InfinityChallengeCommonAssets; }
        }

        public ChallengesGroup ChallengesGroup
        {
            get { return ChallengesGroup.FourElementsInfinityFeaturedGame; }
        }

        public string ChallengeName
        {
            get { return "Elemental Realms"; }
        }

        /// <summary>
        /// Each read builds a new read-only list of six boards, in the order of the array below,
        /// from IsabellesEmpire to WaterRealm.
        /// </summary>
        public ReadOnlyCollection<InfinityChallengeBoardType> BoardTypesCollection
        {
            get
            {
                return new ReadOnlyCollection<InfinityChallengeBoardType>(new[]
                {
                    InfinityChallengeBoardType.IsabellesEmpire,
                    InfinityChallengeBoardType.TayannasTemple,
                    InfinityChallengeBoardType.EarthRealm,
                    InfinityChallengeBoardType.AirRealm,
                    InfinityChallengeBoardType.FireRealm,
                    InfinityChallengeBoardType.WaterRealm
                });
            }
        }
    }
}
