/*
 * Haptic output that vibrates in a chosen pattern, can be cancelled and can be muted.
 */
namespace Evtero.Device
{
    public interface IVibrationDevice
    {
        void Vibrate(VibrateType vibrateType);
        void Cancel();
        bool Mute { get; set; }
    }
}
