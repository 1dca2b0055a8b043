namespace Slots.Common.API.Model.Collectibles
{
    /// <summary>
    /// The always-win machine's settings as the server sends them.
    /// </summary>
    public class AwmSettingsResponse
    {
        public int CollectiblesTimerCountdown { get; set; }

        public int CollectiblesOpensFromLevel { get; set; }

        public string CollectiblesLobbyVideoUrl { get; set; }

        public string AwmLandingPageUrl { get; set; }
    }
}
