/*
 * Supplies the fixed settings for the Set in Stone board-game challenge through
 * IBoardGameFeaturedConfig: its game type, feature type, map and common board asset types,
 * challenge group, name and six boards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALVETIA.Common.Model.Challenges.Infinity;
using Slots.Common.API.Model.Challenges;
using Slots.Common.FeatureChecker;
using Slots.Common.RemoteResource.Assets.Model;

namespace ZALVETIA.Common.Managers.Challenges.BoardGames
{
	public class SetInStoneFeaturedConfig:IBoardGameFeaturedConfig
	{
		public InfinityChallengeGameType GameType 
		{
			get {return InfinityChallengeGameType.SetInStone;}
		}

		public FeatureType FeatureType 
		{
			get {return FeatureType.SetInStoneFeatureType;}
		}

		public RemoteAssetsType RemoteAssetsType 
		{
			get {return RemoteAssetsType.InfinitySetInStoneMap;}
		}

		/// <summary>
		/// Returns the general board asset type, separate from the challenge's own map returned by
		/// RemoteAssetsType.
		/// </summary>
		public RemoteAssetsType InfinityCommonAssets {
			get {
				return  RemoteAssetsType.InfinityBoardAssets;
			}
		}

		public ChallengesGroup ChallengesGroup 
		{
			get {return ChallengesGroup.InfinitySetInStone;}
		}

		public string ChallengeName 
		{
			get {return "Set in Stone";}
		}

		public ReadOnlyCollection<InfinityChallengeBoardType> BoardTypesCollection 
		{
			get 
			{
				// Each read builds and wraps a new list, so callers cannot change the boards and
				// two reads give distinct collections listed first through sixth.
				return new ReadOnlyCollection<InfinityChallengeBoardType>(new List<InfinityChallengeBoardType>
				{
					InfinityChallengeBoardType.SetInStoneFirst,
					InfinityChallengeBoardType.SetInStoneSecond,
					InfinityChallengeBoardType.SetInStoneThird,
					InfinityChallengeBoardType.SetInStoneFourth,
					InfinityChallengeBoardType.SetInStoneFifth,
					InfinityChallengeBoardType.SetInStoneSixth
				});
			}
		}
	}
}
