/*
 * One badge group for a challenge type, holding a count, the last badge's image URL and a
 * read-only list of BadgeInfo. Two constructors adapt the two badge sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.Model.UserCenter.BadgesAndMedals
{
	public class BadgesGroupInfo
	{
		public ChallengeType Type { get; }
		public int Count { get; }
		public string LastImageUrl { get; }
		public IReadOnlyCollection<BadgeInfo> Badges { get; }

		public BadgesGroupInfo(ChallengeType type, int count, string lastImageUrl, IEnumerable<UserBadgeInfo> badges)
		{
			Type = type;
			Count = count;
			LastImageUrl = lastImageUrl;
			// The source is enumerated once into a new list. UserBadgeInfo supplies only id and
			// the two image URLs, while the SelfBadgeInfo overload also passes reward and
			// timestamp.
			Badges = new ReadOnlyCollection<BadgeInfo>(badges.Select(badge => new BadgeInfo(badge.id, badge.image_url, badge.large_image_url)).ToList());
		}

		public BadgesGroupInfo(ChallengeType type, int count, string lastImageUrl, IEnumerable<SelfBadgeInfo> badges)
		{
			Type = type;
			Count = count;
			LastImageUrl = lastImageUrl;
			Badges = new ReadOnlyCollection<BadgeInfo>(badges.Select(badge => new BadgeInfo(badge.Id, badge.ImageUrl, badge.LargeImageUrl, badge.Reward, badge.Timestamp)).ToList());
		}
	}
}
