/*
 * Opens a link in whichever Android app handles it by sending an ACTION_VIEW intent through the
 * held context. Any failure is reported to the feature-errors stream and the log, and never
 * reaches the caller.
 */
using Android.Content;
using System;
using Android.Views;
using Slots.Common;
using XLog;
using Android.Net;
using Slots.Common.Analytics.EventStreaming;
using Uri = Android.Net.Uri;

namespace Slots.Android
{
	public class AndroidBrowser : IBrowser
	{
		private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidBrowser));
		private readonly Context _context;
		private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;

		public AndroidBrowser(Context context, IFeaturesErrorsEventStream featuresErrorsEventStream)
		{
			_context = context;
			_featuresErrorsEventStream = featuresErrorsEventStream;
		}

		public void BrowseUri(string uri)
		{
			try
			{
				// Uri.Parse does not validate the link, so a malformed or unhandled link only
				// fails when StartActivity throws, for example ActivityNotFoundException when no
				// app can open it.
				var intent = new Intent(Intent.ActionView, Uri.Parse(uri));
				_context.StartActivity(intent);
			}
			catch (System.Exception ex)
			{
				var msg = "Failed to open browser with link: " + uri;
				_featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.Financial, msg, ex);
				Log.Error(msg, ex);
			}
		}
	}
}
