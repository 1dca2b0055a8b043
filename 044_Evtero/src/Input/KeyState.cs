/*
 * Key states; the default value 0 is Unknown, before Down and Up.
 */
namespace Evtero.Input
{
    public enum KeyState
    {
        Unknown, Down, Up
    }
}
