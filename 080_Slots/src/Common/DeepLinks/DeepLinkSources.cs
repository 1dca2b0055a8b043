namespace Slots.Common.DeepLinks
{
    /// <summary>
    /// Where a link came from.
    /// </summary>
    public enum DeepLinkSources
    {
        Unknown,
        Facebook,
        AppBoy,
        Notification
    }
}
