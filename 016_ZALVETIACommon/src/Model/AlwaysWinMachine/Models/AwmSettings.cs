/*
 * Holds four read-only settings taken from an AwmSettingsResponse: a countdown, a level threshold
 * and two URLs. The parameterless constructor gives zeros and nulls instead.
 */
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.Model.AlwaysWinMachine.Models
{
    /// <summary>
    /// Data for AWM Collectibles pop ups behavior
    /// </summary>
    public class AwmSettings
    {
        public int CollectiblesStartCountdown { get; }
        public int CollectiblesOpensFromLevel { get; }
        public string CollectiblesLobbyVideoUrl { get; }
        public string AwmLandingPageUrl { get; }

        /// <summary>
        /// Sets both counts to zero and both URLs to null, so anything that reads the URLs must
        /// allow for null.
        /// </summary>
        public AwmSettings()
        {
            CollectiblesStartCountdown = 0;
            CollectiblesOpensFromLevel = 0;
            CollectiblesLobbyVideoUrl = null;
            AwmLandingPageUrl = null;
        }

        /// <summary>
        /// Copies each value unchanged, with the response's CollectiblesTimerCountdown going to
        /// CollectiblesStartCountdown. A null response throws NullReferenceException.
        /// </summary>
        public AwmSettings(AwmSettingsResponse awmSettings)
        {
            CollectiblesStartCountdown = awmSettings.CollectiblesTimerCountdown;
            CollectiblesOpensFromLevel = awmSettings.CollectiblesOpensFromLevel;
            CollectiblesLobbyVideoUrl = awmSettings.CollectiblesLobbyVideoUrl;
            AwmLandingPageUrl = awmSettings.AwmLandingPageUrl;
        }
    }
}
