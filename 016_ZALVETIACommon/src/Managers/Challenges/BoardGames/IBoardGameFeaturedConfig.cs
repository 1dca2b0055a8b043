/*
 * Gives consumers one board game's settings as read-only values: its infinity game type, feature
 * type, the game's own remote asset set and the shared infinity asset set, its challenge group and
 * name, and its board types.
 */
using ZALVETIA.Common.Model.Challenges.Infinity;
using Slots.Common.API.Model.Challenges;
using Slots.Common.FeatureChecker;
using Slots.Common.RemoteResource.Assets.Model;
using System.Collections.ObjectModel;

namespace ZALVETIA.Common.Managers.Challenges.BoardGames
{
    public interface IBoardGameFeaturedConfig
    {
        InfinityChallengeGameType GameType { get; }
        FeatureType FeatureType { get; }
        RemoteAssetsType RemoteAssetsType { get; }
        RemoteAssetsType InfinityCommonAssets { get; }
        ChallengesGroup ChallengesGroup { get; }
        string ChallengeName { get; }
        /// <summary>
        /// Because the collection is read-only, callers can read the board types but cannot add or
        /// remove them through this property.
        /// </summary>
        ReadOnlyCollection<InfinityChallengeBoardType> BoardTypesCollection { get; }
    }
}
