namespace Slots.Common
{
    /// <summary>
    /// The app store's pages for this application: rate and update.
    /// </summary>
    public interface IApplicationMarketplace
    {
        void OpenRatePage();

        void OpenUpdatePage();

        void OpenRateDialog();
    }
}
