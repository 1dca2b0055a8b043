using System.Globalization;
using Android.App;
using Android.OS;
using Evtero.Device;

namespace Evtero.Platform.Android.Device
{
	/// <summary>
	/// What the OS tells of the device: the build's manufacturer and model, the total memory the
	/// activity manager reports (read once, at construction) and the user's language.
	/// </summary>
	public sealed class DeviceInfo : IDeviceInfo
	{
		private readonly ulong _totalMemory;

		public DeviceInfo(ActivityManager activityManager)
		{
			var memoryInfo = new ActivityManager.MemoryInfo();
			activityManager.GetMemoryInfo(memoryInfo);
			_totalMemory = (ulong)memoryInfo.TotalMem;
		}

		public OSFamily OsFamily => OSFamily.Android;

		/// <summary>
		/// The two-letter ISO 639-1 code of the user's language, e.g. "en".
		/// </summary>
		public string GetLanguage639Code() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

		public ulong TotalMemory => _totalMemory;

		public string Manufacturer => Build.Manufacturer;

		public string Model => Build.Model;

		/// <summary>
		/// The SDK's emulator images name their model after the SDK or the emulator; Genymotion
		/// names itself as the manufacturer.
		/// </summary>
		public bool Simulator =>
			Build.Model.Contains("Emulator") || Build.Model.Contains("Android SDK built for") ||
			Build.Manufacturer.Contains("Genymotion");
	}
}
