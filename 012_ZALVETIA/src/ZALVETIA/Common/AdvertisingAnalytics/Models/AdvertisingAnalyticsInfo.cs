namespace ZALVETIA.Common.AdvertisingAnalytics.Models
{
    /// <summary>
    /// An ad that the ad-analytics service watched: the network that showed it and the ad's kind.
    /// </summary>
    public class AdvertisingAnalyticsInfo
    {
        public string AdNetwork { get; set; }

        public string AdType { get; set; }
    }
}
