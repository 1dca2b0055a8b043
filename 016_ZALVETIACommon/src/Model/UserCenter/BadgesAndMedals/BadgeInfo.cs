namespace ZALVETIA.Common.Model.UserCenter.BadgesAndMedals
{
    /// <summary>
    /// A badge the user won: its images, and for the user's own badges the coins it gave and when
    /// (seconds since the epoch).
    /// </summary>
    public class BadgeInfo
    {
        public BadgeInfo(int id, string imageUrl, string largeImageUrl, double reward = 0, long timestamp = 0)
        {
            Id = id;
            ImageUrl = imageUrl;
            LargeImageUrl = largeImageUrl;
            Reward = reward;
            Timestamp = timestamp;
        }

        public int Id { get; }

        public string ImageUrl { get; }

        public string LargeImageUrl { get; }

        public double Reward { get; }

        public long Timestamp { get; }
    }
}
