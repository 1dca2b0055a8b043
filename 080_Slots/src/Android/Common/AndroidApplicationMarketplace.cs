/*
 * Opens this app's store page. It fills the subclass's MarketLinkTemplate with the package name
 * and starts a view intent. If the intent fails to start, the failure goes to the error stream
 * instead of being thrown. The update page and the rate dialog both fall back to this same page.
 */
using System;
using Android.Content;
using Android.Net;
using Slots.Common;

namespace Slots.Android.Common
{
	public abstract class AndroidApplicationMarketplace : IApplicationMarketplace
	{
		private readonly AndroidErrorEventStream _errorsEventStream;
		private readonly Context _context;

		public abstract string MarketLinkTemplate { get; }

		protected AndroidApplicationMarketplace(AndroidErrorEventStream errorsEventStream, Context ctx)
		{
			_errorsEventStream = errorsEventStream;
			_context = ctx;
		}

		public void OpenRatePage()
		{
			// string.Format puts the package name into the template's {0} slot.
			var uri = string.Format(MarketLinkTemplate, _context.ApplicationInfo.PackageName);
			
			try
			{
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri));
				_context.StartActivity(intent);
			}
			catch (Exception ex)
			{
				_errorsEventStream.OpenRatePageError("Failed to open rate page " + uri, ex);
			}
		}

		public virtual void OpenUpdatePage()
		{
			OpenRatePage();
		}

		public void OpenRateDialog()
		{
			OpenRatePage();
		}

		public virtual bool IsVersionCanCheckOnStore => false;

        public virtual bool IsUpdateAvailable => true;
	}
}
