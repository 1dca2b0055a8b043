/*
 * Forwards Android's global layout callback to the GlobalLayoutChanged event, doing nothing when
 * no handler is attached.
 */
using Android.Views;

using System;

namespace Evtero.Platform.Android.Input
{
	internal class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
	{
		public event Action? GlobalLayoutChanged;

		public void OnGlobalLayout()
		{
			GlobalLayoutChanged?.Invoke();
		}
	}
}
