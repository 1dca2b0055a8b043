using Slots.Common.DeepLinks;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Common.DeepLinks
{
    /// <summary>
    /// Keeps the last link that reached the game, and its url in the user settings so that it
    /// outlives the run.
    /// </summary>
    public class DeepLinkHandler : IDeepLinkHandler
    {
        public const string LastLinkKey = "last_deep_link";

        private readonly IKeyValueStorage _userSettings;

        public DeepLinkHandler(IKeyValueStorage userSettings)
        {
            _userSettings = userSettings;
        }

        public DeepLinkData LastLink { get; protected set; }

        public void HandleLink(DeepLinkData deepLinkData)
        {
            LastLink = deepLinkData;
            _userSettings.Put(LastLinkKey, deepLinkData.Url);
        }

        /// <summary>
        /// Links handed to the platform's handler come from outside the running game.
        /// </summary>
        protected LinkType GetLinkType()
        {
            return LinkType.External;
        }
    }
}
