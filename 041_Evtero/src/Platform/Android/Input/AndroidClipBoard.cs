/*
 * Adapts the Android ClipboardManager to IClipBoard by reading and writing its Text property
 * directly.
 */
using Android.Content;

using Evtero.Input;

namespace Evtero.Platform.Android.Input
{
	public class AndroidClipBoard : IClipBoard
	{
		private readonly ClipboardManager _clipboardManager;

		public AndroidClipBoard(ClipboardManager clipboardManager)
		{
			_clipboardManager = clipboardManager;
		}

		public string GetText()
		{
			// The null-forgiving operator only silences the nullable warning, so an empty
			// clipboard can still hand back null.
			return _clipboardManager.Text!;
		}

		public void SetText(string text)
		{
			_clipboardManager.Text = text;
		}
	}
}
