namespace Slots.Common
{
    /// <summary>
    /// Opens addresses in the device's browser.
    /// </summary>
    public interface IBrowser
    {
        void BrowseUri(string uri);
    }
}
