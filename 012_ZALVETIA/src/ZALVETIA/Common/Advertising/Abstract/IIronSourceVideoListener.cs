using System;

namespace ZALVETIA.Common.Advertising.Abstract
{
    /// <summary>
    /// Hears from the ad mediation service, on the game's thread, of its rewarded videos.
    /// </summary>
    public interface IIronSourceVideoListener
    {
        event Action RewardedVideoAdClosed;

        /// <summary>Tells the service's error message.</summary>
        event Action<string> RewardedVideoAdShowFailed;

        event Action RewardedVideoAdOpened;

        event Action<bool> RewardedVideoAvailabilityChanged;
    }
}
