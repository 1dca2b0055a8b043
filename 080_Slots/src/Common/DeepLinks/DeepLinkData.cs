namespace Slots.Common.DeepLinks
{
    /// <summary>
    /// A link that opens the game: its url, where it came from and whether it came from outside
    /// the game.
    /// </summary>
    public class DeepLinkData
    {
        public DeepLinkData(string url, DeepLinkSources source, LinkType linkType)
        {
            Url = url;
            Source = source;
            LinkType = linkType;
        }

        public string Url { get; }

        public DeepLinkSources Source { get; }

        public LinkType LinkType { get; }
    }
}
