/*
 * Reports whether the device runs Android JellyBean or later.
 */
using Android.OS;

namespace Evtero.Platform.Android.Video.ExoPlayer
{
	internal static class ExoPlayerHelper
	{
		public static bool IsCompatibleAndroidVersion()
		{
			return Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean;
		}
	}
}
