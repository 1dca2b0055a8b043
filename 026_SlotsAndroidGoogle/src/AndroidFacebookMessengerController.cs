/*
 * Starts the Messenger app, using a package name and a store link pattern that are read from
 * dynamic config once, at construction. OpenMessenger first asks the package manager for a launch
 * intent for that package. If the app is not installed, it opens the store page instead with a
 * view intent. It does nothing when either config value is empty.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Slots.Common.Config;
using Slots.Common;

namespace Slots.Android.Google
{
	public class AndroidFacebookMessengerController : IFacebookMessengerController
	{
		readonly Context						_applicationContext;
		readonly string							_messengerIntentName;
		readonly string							_googlePlayApplicationLinkPattern;


		public AndroidFacebookMessengerController(Context applicationContext, DynamicConfig dynamicConfig)
		{
			_applicationContext					= applicationContext;
			_messengerIntentName				= dynamicConfig.GetValueSafe<string>("social:fb_messenger_intent_name");
			_googlePlayApplicationLinkPattern	= dynamicConfig.GetValueSafe<string>("social:google_play_application_link_pattern");
		}


		public void OpenMessenger()
		{
			Intent messengerIntent = string.IsNullOrEmpty(_messengerIntentName) ? null :
				_applicationContext.PackageManager.GetLaunchIntentForPackage(_messengerIntentName);
			if (messengerIntent == null)
			{
				if (string.IsNullOrEmpty(_googlePlayApplicationLinkPattern) || string.IsNullOrEmpty(_messengerIntentName))
					return;

				messengerIntent = new Intent(Intent.ActionView);
				// string.Format puts the package name into the pattern's {0} placeholder.
				messengerIntent.SetData(Uri.Parse(string.Format(_googlePlayApplicationLinkPattern, _messengerIntentName)));
			}

			// NewTask is needed because the activity is started from a non-Activity context.
			messengerIntent.SetFlags(ActivityFlags.NewTask);
			_applicationContext.StartActivity(messengerIntent);
		}
	}
}
