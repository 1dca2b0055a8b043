using System.Collections.Generic;

namespace Slots.Common.API.Model.Challenges
{
    /// <summary>
    /// Another user's badges as the server lists them, by challenge type.
    /// </summary>
    public class UserBadgesResponse
    {
        public List<UserBadgesGroup> user_badges = new List<UserBadgesGroup>();
    }

    /// <summary>
    /// The badges a user won in one challenge type.
    /// </summary>
    public class UserBadgesGroup
    {
        public ChallengeType challenge_type;

        public int count;

        public string last_badge_image_url;

        public List<UserBadgeInfo> badges = new List<UserBadgeInfo>();
    }

    public class UserBadgeInfo
    {
        public int id;

        public string image_url;

        public string large_image_url;
    }

    /// <summary>
    /// One of the user's own badges: its challenge type, images, the coins it gave and when.
    /// </summary>
    public class SelfBadgeInfo
    {
        public int Id { get; set; }

        public ChallengeType Type { get; set; }

        public string ImageUrl { get; set; }

        public string LargeImageUrl { get; set; }

        public double Reward { get; set; }

        public long Timestamp { get; set; }
    }
}
