using Android.OS;
using Evtero.Device;

namespace Evtero.Platform.Android.Device
{
	/// <summary>
	/// The device's vibrator: each kind of feedback is one pulse of its own length. Nothing vibrates
	/// while muted or on a device without a vibrator.
	/// </summary>
	public sealed class AndroidVibrationDevice : IVibrationDevice
	{
		private readonly Vibrator _vibrator;

		public AndroidVibrationDevice(Vibrator vibrator)
		{
			_vibrator = vibrator;
		}

		public bool Mute { get; set; }

		public void Vibrate(VibrateType vibrateType)
		{
			if (Mute || _vibrator == null || !_vibrator.HasVibrator)
			{
				return;
			}
			_vibrator.Vibrate(GetDuration(vibrateType));
		}

		public void Cancel()
		{
			_vibrator?.Cancel();
		}

		/// <summary>
		/// Pulse lengths in milliseconds: the impacts are short taps, the notifications longer.
		/// </summary>
		private static long GetDuration(VibrateType vibrateType)
		{
			switch (vibrateType)
			{
				case VibrateType.Light:
					return 10;
				case VibrateType.Medium:
					return 20;
				case VibrateType.Heavy:
					return 40;
				case VibrateType.Success:
					return 50;
				case VibrateType.Warning:
					return 100;
				case VibrateType.Error:
					return 200;
				default:
					return 400;
			}
		}
	}
}
