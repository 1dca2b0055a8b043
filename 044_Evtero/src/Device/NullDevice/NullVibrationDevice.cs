/*
 * Vibration device whose Vibrate and Cancel do nothing; Mute is only stored and affects nothing
 * here.
 */
namespace Evtero.Device.NullDevice
{
    public class NullVibrationDevice : IVibrationDevice
    {
        public void Vibrate(VibrateType vibrateType)
        {
        }

        public void Cancel()
        {

        }

        public bool Mute { get; set; }
    }
}
