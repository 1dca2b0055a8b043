namespace Slots.Common.DeepLinks
{
    /// <summary>
    /// Takes the links that open the game, from the platform, notifications and trackers.
    /// </summary>
    public interface IDeepLinkHandler
    {
        void HandleLink(DeepLinkData deepLinkData);
    }
}
