/*
 * Builds the read-only list of badge groups in one of two ways. One constructor maps a badges
 * response, one group per response entry. The other groups an array of the user's own badges by
 * challenge type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evtero.Ext;
using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.Model.UserCenter.BadgesAndMedals
{
	public class UserBadgesInfo
	{
		public IReadOnlyCollection<BadgesGroupInfo> BadgeGroups { get; }

		public UserBadgesInfo(UserBadgesResponse userBadges)
		{
			var groups = userBadges.user_badges.Select(badgeGroup => new BadgesGroupInfo(badgeGroup.challenge_type, badgeGroup.count, badgeGroup.last_badge_image_url, badgeGroup.badges)).ToList();
			BadgeGroups = new ReadOnlyCollection<BadgesGroupInfo>(groups);
		}

		public UserBadgesInfo(SelfBadgeInfo[] selfBadges)
		{
			// A group's count is its badge count, and its last image belongs to the badge with the
			// highest Id, so Ids 3, 7 and 5 give badge 7's image. Groups keep the order in which
			// their types first appear.
			var groups = selfBadges.GroupBy(badgeInfo => badgeInfo.Type).Select(badgeInfo => new BadgesGroupInfo(badgeInfo.Key, badgeInfo.Count(), badgeInfo.OrderBy(badge => badge.Id).Last().ImageUrl, badgeInfo)).ToList();
			BadgeGroups = new ReadOnlyCollection<BadgesGroupInfo>(groups);
		}
	}
}
