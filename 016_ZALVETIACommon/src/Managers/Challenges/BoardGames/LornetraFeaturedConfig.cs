/*
 * Gives the constant settings for one board-game challenge under IBoardGameFeaturedConfig: its
 * game type, feature flag, asset bundles, challenge group, display name and board list. No fields
 * are kept, so each property read returns the same value.
 */
namespace ZALVETIA.Common.Managers.Challenges.BoardGames
{
    using ZALVETIA.Common.Model.Challenges.Infinity;
    using Slots.Common.FeatureChecker;
    using Slots.Common.RemoteResource.Assets.Model;
    using System.Collections.ObjectModel;
    using Slots.Common.API.Model.Challenges;

    public class LornetraFeaturedConfig : IBoardGameFeaturedConfig
    {
        public InfinityChallengeGameType GameType
        {
            get { return InfinityChallengeGameType.LornetraGame; }
        }

        public FeatureType FeatureType
        {
            get { return FeatureType.LornetraFeaturedGame; }
        }

        public RemoteAssetsType RemoteAssetsType
        {
            get { return RemoteAssetsType.LornetraFeaturedGame; }
        }

        /// <summary>
        /// This common-assets property returns the same game-specific asset type as
        /// RemoteAssetsType, not the InfinityChallengeCommonAssets value that the Infinity and
        /// Octopus configs return.
        /// </summary>
        public RemoteAssetsType InfinityCommonAssets
        {
            get { return RemoteAssetsType.LornetraFeaturedGame; }
        }

        public ChallengesGroup ChallengesGroup
        {
            get { return ChallengesGroup.LornetraFeaturedGame; }
        }

        public string ChallengeName
        {
            // The name is a fixed English literal, not a lookup, so every caller gets the same
            // text.
            get { return "Thirst for riches"; }
        }

        /// <summary>
        /// Each read builds a new read-only list. There are six boards, in order from
        /// LornetraFirstBoard to LornetraSixthsBoard.
        /// </summary>
        public ReadOnlyCollection<InfinityChallengeBoardType> BoardTypesCollection
        {
            get
            {
                return new ReadOnlyCollection<InfinityChallengeBoardType>(new[]
                {
                    InfinityChallengeBoardType.LornetraFirstBoard,
                    InfinityChallengeBoardType.LornetraSecondBoard,
                    InfinityChallengeBoardType.LornetraThirdBoard,
                    InfinityChallengeBoardType.LornetraFourthBoard,
                    InfinityChallengeBoardType.LornetraFifthBoard,
                    InfinityChallengeBoardType.LornetraSixthsBoard
                });
            }
        }
    }
}
