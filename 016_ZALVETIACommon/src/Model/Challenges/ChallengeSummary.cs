/*
 * Builds a read-only snapshot of a challenge summary response, turning its name string into a
 * ChallengeType and copying its counters, coins and end timestamp.
 */
using System.Collections.Generic;
using Evtero.Ext;
using Slots.Common.API.Model;
using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.Model.Challenges
{
	public class ChallengeSummary
	{
		public bool IsFinished { get; }
		public ChallengeType Type { get; }
		public int MissionsToComplete { get; }
		public int CompletedMissions { get; }
		public long SummaryEndTimestamp { get; }
		public IList<Badge> Badges { get; }
		public double Coins { get; }

		public ChallengeSummary(ChallengeSummaryResponse response)
		{
			IsFinished = response.Finished;
			// The name goes through ParseValuedEnum with default(ChallengeType) as its second
			// argument.
			Type = response.Name.ParseValuedEnum(default(ChallengeType));
			MissionsToComplete = response.MissionsToComplete;
			CompletedMissions = response.CompletedMissions;
			// A null badge list becomes an empty list, so Badges can be enumerated without a null
			// check.
			Badges = response.Badges ?? new List<Badge>();
			Coins = response.Coins;
			SummaryEndTimestamp = response.SummaryEndTs;
		}
	}
}
