/*
 * Opens the app's store page through an Android view intent, whose URI comes from a
 * subclass-supplied template formatted with the package name. The update and rate-dialog entry
 * points both fall through to that same page.
 */
namespace Slots.Android
{
    using global::Android.Content;
    using global::Android.Net;
    using global::Android.OS;
    using Slots.Common;
    using Slots.Common.Analytics;

    public abstract class AndroidApplicationMarketplace : IApplicationMarketplace
    {
        private readonly Context _context;

        protected AndroidApplicationMarketplace(Context ctx)
        {
            _context = ctx;
        }

        /// <summary>
        /// Formatted with the package name as its only argument, so a placeholder beyond {0} throws
        /// FormatException.
        /// </summary>
        public abstract string MarketLinkTemplate { get; }

        public void OpenRatePage()
        {
            var marketUri = string.Format(MarketLinkTemplate, _context.ApplicationInfo.PackageName);
            var intent = new Intent(Intent.ActionView, Uri.Parse(marketUri));
            _context.StartActivity(intent);
        }

        public void OpenUpdatePage()
        {
            OpenRatePage();
        }

        public void OpenRateDialog()
        {
            OpenRatePage();
        }
    }
}
