/*
 * Holds the client-side state of one infinity-challenge game. The constructor builds one location
 * object per entry in the static game data. UpdateProgressInfo later merges a progress response
 * into those locations and replaces the notification, total reward and round. Notification and
 * TotalReward stay null until the first update.
 */
using System;
using System.Collections.Generic;
using Slots.Common.API.Model.InfinityChallenge;
using Evtero.Ext;
using System.Linq;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
	public class InfinityChallengeGame
	{
		public int Id { get; }
		public InfinityChallengeGameType Type { get; }
		public StepNotificationMessage Notification { get; private set; }
		public InfinityReward TotalReward { get; private set; }
		public IList<InfinityChallengeLocation> Locations { get; } = new List<InfinityChallengeLocation>();
		public DateTime? RemainingTime { get; }
		public int AssetsId { get; }
		public int Round { get; set; }

		public InfinityChallengeGame(InfinityChallengeGames gameInfo)
		{
			Id = gameInfo.Id;
			Type = gameInfo.Type.ParseValuedEnum(InfinityChallengeGameType.Undefined);
			var remainingTime = TimeSpan.FromSeconds(gameInfo.RemainingTime);
			// The remaining seconds become an absolute UTC deadline fixed at construction: 90
			// gives now plus 90 s, while zero or less gives null.
			RemainingTime = remainingTime.Ticks > 0 ? DateTime.UtcNow + remainingTime : (DateTime?) null;
			AssetsId = gameInfo.AssetsId;
			foreach (var location in gameInfo.Locations)
			{
				Locations.Add(new InfinityChallengeLocation(location));
			}
		}

		public void UpdateProgressInfo(InfinityChallengeGamesProgressResponse gameProgressInfo)
		{
			foreach (var location in gameProgressInfo.Locations)
			{
				// Entries are matched to existing locations by Id. An entry with no match is
				// skipped, and a location absent from the response keeps its old state.
				Locations.FirstOrDefault(c => c.Id == location.Id)?.UpdateProgressInfo(location);
			}
			
			// Replaced on every update, so a response without a step notification clears the
			// previous one.
			Notification = gameProgressInfo.StepNotification != null ? new StepNotificationMessage(gameProgressInfo.StepNotification) : null;
			TotalReward = new InfinityRewardInfo(gameProgressInfo.TotalRewardInfo);
			Round = gameProgressInfo.Round;
		}
	}
}
