using System;

namespace ZALVETIA.Common.AdvertisingAnalytics
{
    /// <summary>
    /// Watches, through the ad-analytics service, the ads that the networks show the signed-in user.
    /// </summary>
    public interface IAdvertisingAnalyticsManager : IDisposable
    {
    }
}
