/*
 * Operating system families a device can report; Unknown is zero, the default.
 */
namespace Evtero.Device
{
    public enum OSFamily
    {
        Unknown = 0,
        Windows = 1,
        Uwp = 2,
        Android = 3,
        Ios = 4,
        Osx = 5,
    }
}
