/*
 * Subclasses the SDK's InstallReceiver only to pass install intents unchanged to its base
 * handling.
 */
using Android.Content;
using Com.Google.Ads.Conversiontracking;

namespace Slots.Android.Google.GoogleAdWords
{
	internal class GoogleAdWordsReceiver: InstallReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			base.OnReceive(context, intent);
		}
	}
}
