/*
 * Copies text to the Android system clipboard through the activity passed to the constructor. It
 * does nothing if the clipboard service is unavailable or if the call throws.
 */
using System;
using Android.App;
using Android.Content;
using Android.Text;
using Slots.Common.Utils;

namespace BrivaRix.Android
{
	public class AndroidClipboard : IClipboardManager
	{
		private readonly Activity _activity;

		public AndroidClipboard(Activity activity)
		{
			_activity = activity;
		}

		#region IClipboardManager implementation

		public void CopyText(string text)
		{
			try
			{
				var clipboard = _activity.GetSystemService(Context.ClipboardService) as ClipboardManager;
				if (clipboard != null)
				{
					clipboard.Text = text;
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion
	}
}
