/*
 * Vibration patterns for IVibrationDevice; Default is zero, the default value.
 */
namespace Evtero.Device
{
    public enum VibrateType
    {
        Default = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
        Light = 4,
        Medium = 5,
        Heavy = 6,
    }
}
