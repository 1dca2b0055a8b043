/*
 * Listens for the store's install-referrer broadcast and forwards each intent to a fresh
 * GoogleAdWordsReceiver.
 */
using Android.App;
using Android.Content;

using Slots.Android.Google.GoogleAdWords;

namespace Slots.Android.Google
{
	/// <summary>
	/// Exported so that a sender outside this app can deliver the broadcast.
	/// </summary>
	[BroadcastReceiver(Enabled = true, Exported = true)]
	[IntentFilter(new [] { "com.android.vending.INSTALL_REFERRER" })]
	public class AppInstallBroadcastReceiver: BroadcastReceiver {
		public override void OnReceive(Context context, Intent intent)
		{
			new GoogleAdWordsReceiver().OnReceive(context, intent);
		}
	}
}
