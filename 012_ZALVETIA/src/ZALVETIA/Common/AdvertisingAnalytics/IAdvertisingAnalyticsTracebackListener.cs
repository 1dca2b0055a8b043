using System;
using ZALVETIA.Common.AdvertisingAnalytics.Models;

namespace ZALVETIA.Common.AdvertisingAnalytics
{
    /// <summary>
    /// Hears from the ad-analytics service, on the game's thread, of each ad that a network showed and closed.
    /// </summary>
    public interface IAdvertisingAnalyticsTracebackListener
    {
        event Action<AdvertisingAnalyticsInfo> AdDisplayedAndMonitored;

        event Action<AdvertisingAnalyticsInfo> AdClosedAndMonitored;
    }
}
